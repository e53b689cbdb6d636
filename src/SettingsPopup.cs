using UnityEngine;

/// <summary>
/// The settings popup; GameManager shows the sign-in status on its label.
/// </summary>
public class SettingsPopup : MonoBehaviour {
	public UILabel signedInLabel;
}
