using UnityEngine;

/// <summary>
/// Sits on every rigidbody of the runner and keeps where it was at the last physics step, so a
/// death can give each ragdoll bone the speed it had.
/// </summary>
public class RunnerCollider : MonoBehaviour {
	public Vector3 lastPosition;

	void Awake() {
		RecordPosition();
	}

	void FixedUpdate() {
		RecordPosition();
	}

	private void RecordPosition() {
		// The root's rigidbody is destroyed when the runner dies.
		if (rigidbody != null) {
			lastPosition = rigidbody.position;
		}
	}
}
