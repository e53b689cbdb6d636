using UnityEngine;

/// <summary>
/// A floor piece. ObstacleManager stretches it in x to fill the span under a background; its
/// texture is tiled to match so the pattern keeps its size and runs on across joins.
/// </summary>
public class FloorScript : MonoBehaviour {
	public bool DontPool = false;
	// The "Ground" child, centred on the root, as wide as the floor in x.
	public Transform ground;

	// The unscaled width: the root's own scale does not change the ground's local scale.
	public float Width {
		get { return ground.localScale.x; }
	}

	// The ground's left edge, relative to the root, in the root's unscaled units.
	public Vector3 StartPositionOffset {
		get { return new Vector3(ground.localPosition.x - ground.localScale.x / 2f, ground.localPosition.y, ground.localPosition.z); }
	}

	/// <summary>
	/// The texture repeats once per unscaled width, so a floor stretched by scale shows scale
	/// repeats, starting at offset. Returns the offset at which the next floor continues.
	/// </summary>
	public float RescaleTexture(float scale, float offset) {
		Material material = renderer.material;
		material.mainTextureScale = new Vector2(scale, material.mainTextureScale.y);
		material.mainTextureOffset = new Vector2(offset, material.mainTextureOffset.y);
		return Mathf.Repeat(offset + scale, 1f);
	}
}
