using UnityEngine;

/// <summary>
/// The sign-in popup. GameManager wires the buttons (each carries a UIButton) and sets which show.
/// </summary>
public class SignInPopup : MonoBehaviour {
	public GameObject signInButton;
	public GameObject skipButton;
	public GameObject signOutButton;
	public UILabel skipButtonLabel;
}
