using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On every level piece placed by ObstacleManager (obstacles, backgrounds, transitions, gaps,
/// skies, collectables). Its Start and End markers give its width; a piece with a velocity moves
/// towards the runner and raises an alert once as it closes in.
/// </summary>
public class ObstacleScript : MonoBehaviour {
	// Prefab settings
	public bool DontPool = false;
	public int poolTotal = 1;
	public bool hasFloor = false;
	public int GapGroup = -1;
	public Vector3 velocity = Vector3.zero;
	// How far ahead of the runner a moving piece raises its alert.
	public float alertDistance = 25f;

	public bool moving = false;

	public Transform startMarker;
	public Transform endMarker;
	public GameObject coinField;
	public AudioClip[] alertSounds;
	public AudioClip[] deathSounds;

	private Runner runner;
	private bool alertRaised = false;
	private bool blasted = false;

	// Every part below the root with its original local position, and every collectable in it
	// (the coins, and the root itself on a power-up).
	private List<Transform> parts;
	private List<Vector3> partPositions;
	private List<CollectableScript> collectables;

	void Awake() {
		RecordParts();
	}

	public bool HasStartEnd {
		get { return startMarker != null && endMarker != null; }
	}

	public float Width {
		get { return HasStartEnd ? endMarker.position.x - startMarker.position.x : 0f; }
	}

	public Vector3 StartPositionOffset {
		get { return HasStartEnd ? startMarker.position - transform.position : Vector3.zero; }
	}

	public void SetCoinField(bool onOff) {
		if (coinField != null) {
			coinField.SetActive(onOff);
		}
	}

	public void setNewRunnerInstance(Runner newRunner) {
		runner = newRunner;
	}

	/// <summary>
	/// Makes a pooled piece ready for a new use. The coin field's shown state is left as
	/// SetCoinField put it.
	/// </summary>
	public void Reset() {
		if (parts == null) {
			RecordParts();
		}

		for (int i = 0; i < parts.Count; i++) {
			parts[i].localPosition = partPositions[i];
		}
		foreach (CollectableScript collectable in collectables) {
			collectable.Reset();
		}

		if (collider != null) {
			collider.enabled = true;
		}
		if (rigidbody != null) {
			rigidbody.velocity = Vector3.zero;
		}

		moving = false;
		alertRaised = false;
		blasted = false;
	}

	void Update() {
		if (velocity == Vector3.zero || runner == null || !runner.alive) {
			return;
		}

		transform.position = transform.position + velocity * Time.deltaTime;
		moving = true;

		if (!alertRaised) {
			float gap = transform.position.x - runner.transform.position.x;
			float closingSpeed = runner.velocity.x - velocity.x;
			if (gap > 0f && gap <= alertDistance && closingSpeed > 0f) {
				alertRaised = true;
				runner.gameManager.StartAlert(transform.position, gap / closingSpeed, alertSounds);
			}
		}
	}

	void OnCollisionEnter(Collision collision) {
		if (blasted) {
			return;
		}

		Runner hitRunner = FindRunner(collision.gameObject.transform);
		if (hitRunner != null && hitRunner.invincibility_mode) {
			// Blasted away by the invincible runner: it does not hit again this use.
			blasted = true;
			if (collider != null) {
				collider.enabled = false;
			}
			if (deathSounds != null && deathSounds.Length > 0) {
				hitRunner.gameManager.PlayObstacleDeathSound(deathSounds);
			}
		}
	}

	// The runner itself or one of its bones.
	private Runner FindRunner(Transform part) {
		while (part != null) {
			Runner found = part.GetComponent<Runner>();
			if (found != null) {
				return found;
			}
			part = part.parent;
		}
		return null;
	}

	private void RecordParts() {
		parts = new List<Transform>();
		partPositions = new List<Vector3>();
		collectables = new List<CollectableScript>();

		CollectableScript own = GetComponent<CollectableScript>();
		if (own != null) {
			collectables.Add(own);
		}
		RecordChildren(transform);
	}

	// Walks the transforms rather than GetComponentsInChildren, so parts under a hidden coin
	// field are found too.
	private void RecordChildren(Transform parent) {
		foreach (Transform child in parent) {
			parts.Add(child);
			partPositions.Add(child.localPosition);
			CollectableScript collectable = child.GetComponent<CollectableScript>();
			if (collectable != null) {
				collectables.Add(collectable);
			}
			RecordChildren(child);
		}
	}
}
