using UnityEngine;

// A prefab the level generator places: loaded once from Resources, instances pooled by name.
public class LevelElement {
	// The last part of the resource path; pooled instances carry the same name.
	public string name;
	public Object loadedResourceObject;
	// Weight for the weighted pick among a level's obstacles.
	public float frequency;
	// How many times it has been picked.
	public int shows;
	// Base gap left after it.
	public float shadow;
	// Up to this much extra gap, at random, after it.
	public float randGapX;
	public int poolTotal;
	public bool pooled;

	public LevelElement(string path, float frequency = 0, float shadow = 0) {
		int slash = path.LastIndexOf('/');
		name = slash >= 0 ? path.Substring(slash + 1) : path;
		loadedResourceObject = Resources.Load(path);
		this.frequency = frequency;
		this.shadow = shadow;
		shows = 0;
		randGapX = 0;
		poolTotal = 0;
		pooled = false;
	}
}
