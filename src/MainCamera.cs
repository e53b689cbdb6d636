using UnityEngine;

/// <summary>
/// Follows its target each frame at the offset of the current view: the menu view (the offset
/// found at Start), close on the runner for the intro, inside the ministry, or out in the street.
/// </summary>
public class MainCamera : MonoBehaviour {
	// The runner, its ragdoll's spine after a death, the new runner after a revive.
	public Transform target;
	// Set on a revive, so the intro view does not come back.
	public bool alreadyStarted = false;

	public Vector3 introOffset = new Vector3(2f, 1.5f, -4f);
	public Vector3 indoorOffset = new Vector3(4f, 2.5f, -9f);
	public Vector3 outsideOffset = new Vector3(5f, 3.5f, -13f);
	// Fraction of the way to the wanted position covered per second while damping is on.
	public float dampingSpeed = 3f;

	private Vector3 menuOffset = Vector3.zero;
	private Vector3 currentOffset = Vector3.zero;
	private bool damping = true;

	void Start() {
		if (target != null) {
			menuOffset = transform.position - target.position;
		}
		currentOffset = menuOffset;
	}

	public void GoToIntroCamera() {
		if (!alreadyStarted) {
			currentOffset = introOffset;
		}
	}

	public void GoToIndoorCamera() {
		currentOffset = indoorOffset;
	}

	public void GoToOutsideCamera() {
		currentOffset = outsideOffset;
	}

	// Off during a head start, so the camera keeps up with the runner at once.
	public void ToggleDamping(bool onOff) {
		damping = onOff;
	}

	void LateUpdate() {
		if (target == null) {
			return;
		}

		Vector3 wanted = target.position + currentOffset;
		if (damping) {
			transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(dampingSpeed * Time.deltaTime));
		} else {
			transform.position = wanted;
		}
	}
}
