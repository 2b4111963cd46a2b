// Stand-in for DOTween's tween settings so that the game's scripts run without it.
namespace DG.Tweening;

public static class TweenSettingsExtensions
{
	// Jumps to endValue (or current + endValue) now and tweens back to the current value.
	public static T From<T>(this T t, bool isRelative) where T : Tweener
	{
		t.MakeFrom(isRelative);
		return t;
	}

	public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
	{
		t.onComplete = action;
		return t;
	}

	public static T SetDelay<T>(this T t, float delay) where T : Tween
	{
		t.delay = delay;
		return t;
	}

	public static T SetEase<T>(this T t, Ease ease) where T : Tween
	{
		t.ease = ease;
		return t;
	}

	// The end value is an offset from the start (set before the tween starts).
	public static T SetRelative<T>(this T t) where T : Tween
	{
		t.relative = true;
		return t;
	}

	// For hosts placing a scene's tween that DOTween.Play/Rewind(id) then drive.
	public static T SetId<T>(this T t, object id) where T : Tween
	{
		t.id = id;
		return t;
	}
}
