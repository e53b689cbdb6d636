using UnityEngine;

/// <summary>
/// One tutorial message. Clicking it dismisses it and moves the tutorial on.
/// </summary>
public class TutorialText : MonoBehaviour {
	public GameManager gm;
	public UILabel label;

	private bool clicked = false;

	public string text {
		get { return label.text; }
		set { label.text = value; }
	}

	void OnClick() {
		// Only the first click on a text moves the tutorial on.
		if (clicked) {
			return;
		}
		clicked = true;

		PopupDissmisser dismisser = GetComponent<PopupDissmisser>();
		if (dismisser != null) {
			dismisser.DismissWithAnimation();
		} else {
			Destroy(gameObject);
		}

		gm.TutorialGoNext();
	}
}
