// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the hidden runner whose Update advances every free tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		static readonly List<Tween> sTweens = new List<Tween>();
		static DOTweenRunner sRunner;

		internal static void Add(Tween t) {
			// a fresh world (no runner alive) drops the tweens of the old one
			if (sRunner == null) {
				sTweens.Clear();
				sRunner = new GameObject("[DOTween]").AddComponent<DOTweenRunner>();
			}
			sTweens.Add(t);
		}

		internal static void Remove(Tween t) { sTweens.Remove(t); }

		internal static void Update(float dt) {
			foreach (Tween t in sTweens.ToArray()) {
				if (t.active && t.target is Object o && o == null)
					t.active = false;
				if (t.active)
					t.Step(dt);
			}
			sTweens.RemoveAll(t => !t.active);
		}

		public static Sequence Sequence() { return new Sequence(); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			float from = 0f;
			return new ValueTweener(null, duration, () => from = getter(), e => setter(from + (endValue - from) * e), () => System.Math.Abs(endValue - from));
		}

		// completes the active tweens with this target; returns how many
		public static int Complete(object targetOrId, bool withCallbacks = false) {
			int n = 0;
			foreach (Tween t in sTweens.ToArray())
				if (t.active && !t.complete && Equals(t.target, targetOrId)) {
					t.Complete();
					n++;
				}
			sTweens.RemoveAll(t => !t.active);
			return n;
		}
	}

	public sealed class DOTweenRunner : MonoBehaviour
	{
		void Update() { DOTween.Update(Time.deltaTime); }
	}
}
