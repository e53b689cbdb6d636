using UnityEngine;

/// <summary>
/// A message with one button. The prefab wires the button to its PopupDissmisser.
/// </summary>
public class ModalPopup : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel buttonLabel;

	public string Title {
		get { return titleLabel.text; }
		set { titleLabel.text = value; }
	}

	public string ButtonText {
		get { return buttonLabel.text; }
		set { buttonLabel.text = value; }
	}
}
