// Stand-in for DOTween's shortcut extensions so that the game's scripts run without it.
using UnityEngine;

namespace DG.Tweening;

public static class ShortcutExtensions
{
	/// <summary>
	/// Every snapping argument here is ignored, as is randomness, unlike DOTween, where snapping
	/// rounds to integers and randomness varies the shake direction.
	/// </summary>
	static Tweener LocalPos(Transform t, Vector3 end, Vector3 mask, float duration) => DOTween.Add(new Tweener(t, () => t.localPosition, v => t.localPosition = v, end, mask, duration));

	public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) => LocalPos(t, endValue, Vector3.one, duration);

	public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) => LocalPos(t, new Vector3(0f, endValue, 0f), Vector3.up, duration);

	public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) => DOTween.Add(new Tweener(t, () => t.position, v => t.position = v, new Vector3(0f, endValue, 0f), Vector3.up, duration));

	public static Tweener DOScaleY(this Transform t, float endValue, float duration) => DOTween.Add(new Tweener(t, () => t.localScale, v => t.localScale = v, new Vector3(0f, endValue, 0f), Vector3.up, duration));

	// Shakes the local position and ends back where it started.
	public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
	{
		Tweener tw = LocalPos(t, Vector3.zero, Vector3.one, duration);
		tw.shake = strength;
		tw.vibrato = vibrato;
		tw.fadeOut = fadeOut;
		return tw;
	}
}
