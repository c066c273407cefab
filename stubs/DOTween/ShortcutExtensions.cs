// Stand-in for DOTween (DG.Tweening): the Transform shortcuts and the tween settings/control extensions that the game calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// snapping is ignored here and in DOLocalMove and DOPunchPosition; in DOTween, true rounds
		/// every tweened value to a whole number.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return new ValueTweener(target, duration, () => from = target.position, e => target.position = from + (endValue - from) * e, () => (endValue - from).magnitude);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) {
			Vector3 from = Vector3.zero;
			return new ValueTweener(target, duration, () => from = target.localPosition, e => target.localPosition = from + (endValue - from) * e, () => (endValue - from).magnitude);
		}

		// the shortest way to the end angles, each axis at most 180 degrees
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) {
			Vector3 from = Vector3.zero, delta = Vector3.zero;
			return new ValueTweener(target, duration, () => {
				from = target.localEulerAngles;
				delta = new Vector3(Mathf.DeltaAngle(from.x, endValue.x), Mathf.DeltaAngle(from.y, endValue.y), Mathf.DeltaAngle(from.z, endValue.z));
			}, e => target.localEulerAngles = from + delta * e, () => delta.magnitude);
		}

		// shakes the local position toward punch and back, vibrato half-swings a second, fading out; ends where it began
		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) {
			Vector3 from = Vector3.zero;
			int swings = Math.Max(1, (int)(vibrato * duration));
			Tweener t = new ValueTweener(target, duration, () => from = target.localPosition, e => {
				float s = Mathf.Sin(Mathf.PI * swings * e);
				target.localPosition = from + punch * (s * (swings == 1 ? 1f : 1f - e) * (s < 0f ? elasticity : 1f));
			}, () => punch.magnitude);
			t.ease = Ease.Linear;
			return t;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween { t.speedBased = isSpeedBased; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.overshoot = overshoot; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static Sequence Append(this Sequence s, Tween t) { s.Add(t); return s; }
	}

	public static class TweenExtensions
	{
		public static bool IsActive(this Tween t) { return t.active; }

		public static void Kill(this Tween t) { t.active = false; }

		public static void PlayForward(this Tween t) {
			if (t.active && !t.complete)
				t.playing = true;
		}
	}
}
