using UnityEngine;

/// <summary>
/// On the loose brolly and briefcase models: the renderer whose skin and fade the runner sets.
/// </summary>
public class UmbrellaBriefcaseSkinScript : MonoBehaviour {
	public SkinnedMeshRenderer skinnedMeshRenderer;
}
