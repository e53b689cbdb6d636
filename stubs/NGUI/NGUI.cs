// Stand-in for the NGUI interface library (outside code that cannot be had here): widgets keep
// their text, sprite, colour and size; buttons run their onClick lists; tweens advance in Update
// and run onFinished when they end. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>An alpha of 0 hides the rect and all under it.</summary>
public class UIRect : MonoBehaviour {
	float rectAlpha = 1;
	public virtual float alpha { get { return rectAlpha; } set { rectAlpha = value; } }
}

public class UIPanel : UIRect { }

public class UIWidget : UIRect {
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public override float alpha {
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget {
	public string text = "";
}

public class UISprite : UIWidget {
	public string spriteName = "";
}

public class UICamera : MonoBehaviour {
	public static Camera currentCamera;
}

public class EventDelegate {
	public delegate void Callback();
	public Callback callback;

	public EventDelegate(Callback callback) { this.callback = callback; }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) {
		EventDelegate d = new EventDelegate(callback);
		list.Add(d);
		return d;
	}

	public static void Execute(List<EventDelegate> list) {
		foreach (EventDelegate d in list.ToArray()) d.callback();
	}
}

public class UIButton : MonoBehaviour {
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick() {
		if (enabled) EventDelegate.Execute(onClick);
	}
}

public static class NGUITools {
	/// <summary>A copy of the prefab under the parent, at the parent's origin and on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = prefab.transform.localPosition;
		go.layer = parent.layer;
		return go;
	}

	public static void SetActive(GameObject go, bool state) { go.SetActive(state); }
}

/// <summary>Lays its active children out in a column, cellHeight apart.</summary>
public class UIGrid : MonoBehaviour {
	public float cellHeight = 100f;

	public void Reposition() {
		int row = 0;
		foreach (Transform child in transform) {
			if (child.gameObject.activeSelf) child.localPosition = new Vector3(0, -row++ * cellHeight, 0);
		}
	}
}

public class UIScrollView : MonoBehaviour {
	/// <summary>Scrolls back to the top of the list.</summary>
	public void ResetPosition() { transform.localPosition = Vector3.zero; }
}

/// <summary>
/// Moves its factor from 0 to 1 (forward) or back over duration seconds, after delay, then stops
/// and runs onFinished with current set to itself. An enabled tween plays forward of itself.
/// </summary>
public abstract class UITweener : MonoBehaviour {
	public static UITweener current;
	public float duration = 0.5f;
	public float delay;
	public int tweenGroup;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float factor;
	int direction = 1;
	float waited = -1;

	public void PlayForward() { Play(1); }
	public void PlayReverse() { Play(-1); }

	void Play(int newDirection) {
		direction = newDirection;
		waited = -1;
		enabled = true;
	}

	public void ResetToBeginning() {
		factor = direction > 0 ? 0 : 1;
		OnUpdate(factor);
	}

	void Update() {
		if (!enabled) return;
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (waited < 0) waited = 0;
		if (waited < delay) {
			waited += dt;
			return;
		}
		factor = Mathf.Clamp01(factor + direction * (duration > 0 ? dt / duration : 1));
		OnUpdate(factor);
		if ((direction > 0 && factor >= 1) || (direction < 0 && factor <= 0)) {
			enabled = false;
			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
		}
	}

	protected abstract void OnUpdate(float f);
}

public class TweenPosition : UITweener {
	public Vector3 from, to;
	protected override void OnUpdate(float f) { transform.localPosition = Vector3.Lerp(from, to, f); }
}

public class TweenAlpha : UITweener {
	public float from = 1, to = 1;

	protected override void OnUpdate(float f) {
		UIRect r = GetComponent<UIRect>();
		if (r != null) r.alpha = Mathf.Lerp(from, to, f);
	}

	/// <summary>Fades the object's widget from its alpha now to the given one.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
		UIRect r = go.GetComponent<UIRect>();
		tween.from = r != null ? r.alpha : 1;
		tween.to = alpha;
		tween.duration = duration;
		tween.ResetToBeginning();
		tween.PlayForward();
		return tween;
	}
}
