using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Closes a popup: plays its tweens backwards and destroys it once they have all ended.
/// </summary>
public class PopupDissmisser : MonoBehaviour {
	private bool dismissing = false;
	private List<UITweener> pendingTweens = new List<UITweener>();

	public void DismissWithAnimation() {
		// A second call while the first is under way changes nothing.
		if (dismissing) {
			return;
		}
		dismissing = true;

		UITweener[] tweens = GetComponentsInChildren<UITweener>();
		if (tweens.Length == 0) {
			Destroy(gameObject);
			return;
		}

		pendingTweens.AddRange(tweens);
		foreach (UITweener tween in tweens) {
			UITweener thisTween = tween;
			EventDelegate.Add(thisTween.onFinished, () => TweenEnded(thisTween));
			thisTween.PlayReverse();
		}
	}

	private void TweenEnded(UITweener tween) {
		// Each tween counts once, however often its onFinished runs.
		if (pendingTweens.Remove(tween) && pendingTweens.Count == 0) {
			Destroy(gameObject);
		}
	}
}
