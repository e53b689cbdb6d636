// Stand-in for the game engine's physics (UnityEngine: Collider, CharacterController, Rigidbody,
// ConfigurableJoint, Collision, ControllerColliderHit, Physics). No solver: one flat ground at
// y = 0 for the character controller; contacts come from the host.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
	}

	/// <summary>Moves its transform and stops it on the ground at y = 0.</summary>
	public class CharacterController : Collider {
		static GameObject ground;
		bool grounded = true;

		public bool isGrounded { get { return grounded; } }

		public void Move(Vector3 motion) {
			Vector3 p = transform.position + motion;
			bool wasGrounded = grounded;
			grounded = p.y <= 0f;
			if (grounded) p.y = 0f;
			transform.position = p;
			if (grounded && !wasGrounded) {
				// Landing: the engine tells the scripts what they touched.
				if (ground == null) {
					ground = new GameObject("Ground");
					ground.tag = "Ground";
					ground.AddComponent<Collider>();
					Object.DontDestroyOnLoad(ground);
				}
				gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { gameObject = ground, collider = ground.GetComponent<Collider>() });
			}
		}
	}

	public class ControllerColliderHit {
		public GameObject gameObject;
		public Collider collider;
	}

	public class Collision {
		public GameObject gameObject;
		public Collider collider;
		public Rigidbody rigidbody;
	}

	/// <summary>Keeps what is set; simulates nothing.</summary>
	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;
		/// <summary>The forces added since the object was made, summed; nothing moves by them.</summary>
		public Vector3 addedForce;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 force) { addedForce += force; }
		public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier) {
			Vector3 away = transform.position - position;
			addedForce += (away.magnitude > 0 ? away / away.magnitude : Vector3.zero) * force;
		}
	}

	public class ConfigurableJoint : Component { }

	public static class Physics {
		/// <summary>There is no solver to tell; contacts come from the host's hit command.</summary>
		public static void IgnoreCollision(Collider a, Collider b) { }
	}
}
