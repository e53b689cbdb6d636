using UnityEngine;

/// <summary>
/// A coin or a power-up. The runner collects it by running into it, or, for a coin, by passing
/// near it while the coin magnet is on. A collected one is only hidden, not deactivated, so the
/// level's cleanup still finds it and pools it.
/// </summary>
public class CollectableScript : MonoBehaviour {
	public enum CollectableType {
		collectible, Coin, SlowMo, Invincible, CoinMagnet
	};

	public CollectableType collectableType;

	public float magnetRadius = 8f;
	public float magnetSpeed = 20f;
	public float magnetCollectDistance = 0.5f;

	private bool collected = false;
	// Set once the magnet has pulled it off its place.
	private bool pulled = false;
	private Vector3 originalLocalPosition;

	// A destroyed GameManager (after a scene reload) counts as null and is looked up again.
	private static GameManager gameManager;

	void Awake() {
		originalLocalPosition = transform.localPosition;
	}

	void Update() {
		if (collected || collectableType != CollectableType.Coin) {
			return;
		}

		Vector3 target = Runner.centerPosition;
		// A coin already on its way keeps flying even if the magnet runs out.
		if (!pulled) {
			if (GameManager.CurrentPowerup != GameManager.PowerupTypes.coinMagnet || Vector3.Distance(transform.position, target) > magnetRadius) {
				return;
			}
			pulled = true;
		}

		transform.position = Vector3.MoveTowards(transform.position, target, magnetSpeed * Time.deltaTime);
		if (Vector3.Distance(transform.position, target) <= magnetCollectDistance) {
			Collect();
		}
	}

	void OnTriggerEnter(Collider other) {
		if (!collected && other.GetComponent<Runner>() != null) {
			Collect();
		}
	}

	private void Collect() {
		collected = true;
		SetDrawn(transform, false);
		if (collider != null) {
			collider.enabled = false;
		}

		if (gameManager == null) {
			gameManager = GameObject.Find("_GameManager").GetComponent<GameManager>();
		}
		gameManager.Collected(this);
	}

	public void Reset() {
		collected = false;
		SetDrawn(transform, true);
		if (collider != null) {
			collider.enabled = true;
		}
		if (pulled) {
			transform.localPosition = originalLocalPosition;
			pulled = false;
		}
	}

	// Shows or hides the renderers of this object and its children, leaving alone any child that
	// is a collectable of its own (the coins beside a power-up).
	private void SetDrawn(Transform part, bool drawn) {
		if (part.renderer != null) {
			part.renderer.enabled = drawn;
		}
		foreach (Transform child in part) {
			if (child.GetComponent<CollectableScript>() == null) {
				SetDrawn(child, drawn);
			}
		}
	}
}
