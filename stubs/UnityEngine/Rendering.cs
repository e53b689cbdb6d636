// Stand-in for the game engine's cameras, lights, renderers, materials, textures, particles,
// animator, audio and gizmos (UnityEngine). Nothing is drawn or heard: each keeps what is set.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour {
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float aspect = 16f / 9f;
		public bool orthographic;
		public float orthographicSize = 5f;

		public static Camera main {
			get {
				foreach (GameObject go in Engine.objects) {
					if (go.CompareTag("MainCamera") && go.activeInHierarchy) return go.GetComponent<Camera>();
				}
				return null;
			}
		}

		// The view is taken as a flat one, orthographicSize units above and below the centre.
		float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) * PixelsPerUnit + Screen.width / 2f, (p.y - c.y) * PixelsPerUnit + Screen.height / 2f, p.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 s) {
			Vector3 c = transform.position;
			return new Vector3((s.x - Screen.width / 2f) / PixelsPerUnit + c.x, (s.y - Screen.height / 2f) / PixelsPerUnit + c.y, s.z + c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v) {
			return ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
		}
	}

	public class Light : Behaviour {
		public Color color = Color.white;
	}

	public class Texture : Object { }

	public class Texture2D : Texture {
		public readonly int width, height;
		Color[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		public void Apply() { }
	}

	public class Shader : Object { }

	public class Material : Object {
		public Shader shader;
		public Vector2 mainTextureScale = new Vector2(1, 1);
		public Vector2 mainTextureOffset;
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }
		public Material(Material source) {
			name = source.name;
			shader = source.shader;
			mainTextureScale = source.mainTextureScale;
			mainTextureOffset = source.mainTextureOffset;
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
		}
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
	}

	public class Renderer : Component {
		public bool enabled = true;
		/// <summary>Nothing is drawn here, so no renderer is seen by a camera.</summary>
		public bool isVisible;
		Material shared = new Material();
		bool ownMaterial;

		/// <summary>This renderer's own copy of its material, made on first use, as in the engine.</summary>
		public Material material {
			get {
				if (!ownMaterial) { shared = new Material(shared); ownMaterial = true; }
				return shared;
			}
			set { shared = value; ownMaterial = true; }
		}

		internal override void OnCloned() { ownMaterial = false; }
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class ParticleSystem : Component {
		public bool enableEmission = true;
		/// <summary>Nothing is drawn here.</summary>
		public void Emit(int count) { }
	}

	/// <summary>Keeps its parameters and the triggers not yet taken by the host's animation clips.</summary>
	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly HashSet<string> triggers = new HashSet<string>();
		public void SetBool(string id, bool value) { parameters[id] = value; }
		public void SetFloat(string id, float value) { parameters[id] = value; }
		public void SetInteger(string id, int value) { parameters[id] = value; }
		public void SetTrigger(string id) { triggers.Add(id); }
		public bool GetBool(string id) { object v; return parameters.TryGetValue(id, out v) && (bool)v; }
		public int GetInteger(string id) { object v; return parameters.TryGetValue(id, out v) ? (int)v : 0; }
	}

	public class AudioClip : Object {
		public float length = 1f;
	}

	/// <summary>Plays nothing; keeps its settings and what it was asked to play, and for how long.</summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public AudioClip lastOneShot;
		bool playing;
		float startedAt;

		public bool isPlaying {
			get { return playing && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length); }
		}
		public void Play() { playing = true; startedAt = Time.realtimeSinceStartup; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
		public void PlayOneShot(AudioClip oneShot) { lastOneShot = oneShot; }
	}

	/// <summary>Prints what it would draw in the editor's scene view.</summary>
	public static class Gizmos {
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawWireCube(Vector3 center, Vector3 size) {
			Console.WriteLine("gizmo wire cube: centre " + center + ", size " + size + ", matrix " + matrix);
		}

		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) {
			Console.WriteLine(string.Format("gizmo frustum: centre {0}, fov {1:0.##}, far {2:0.##}, near {3:0.##}, aspect {4:0.##}, matrix {5}", center, fov, maxRange, minRange, aspect, matrix));
		}
	}
}
