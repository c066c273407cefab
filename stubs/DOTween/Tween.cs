// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, advanced each frame by DOTween's hidden runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease
	{
		Linear = 1,
		OutQuad = 6,
		OutBack = 27,
	}

	public abstract class Tween
	{
		internal object target;
		internal float delay, duration, elapsed, overshoot = 1.70158f;
		internal Ease ease = Ease.OutQuad;
		internal bool autoKill = true, speedBased, playing = true, active = true, started, complete;
		internal TweenCallback onComplete;
		internal Sequence parent;

		protected Tween() { DOTween.Add(this); }

		// frame step of a free tween (not inside a Sequence)
		internal void Step(float dt) {
			if (!playing || complete)
				return;
			if (delay > 0f) {
				float d = Math.Min(delay, dt);
				delay -= d;
				dt -= d;
				if (delay > 0f)
					return;
			}
			Goto(elapsed + dt);
		}

		// moves to time t (clamped to the duration), firing OnComplete and the kill at the end
		internal void Goto(float t) {
			if (!started) {
				started = true;
				Startup();
			}
			elapsed = Math.Min(t, duration);
			Apply(duration <= 0f ? 1f : elapsed / duration);
			if (elapsed >= duration && !complete) {
				complete = true;
				playing = false;
				if (onComplete != null)
					onComplete();
				if (autoKill && parent == null)
					active = false;
			}
		}

		internal void Complete() {
			if (active && !complete)
				Goto(duration);
		}

		protected abstract void Startup();
		protected abstract void Apply(float t);

		internal float Eval(float t) {
			switch (ease) {
				case Ease.Linear: return t;
				case Ease.OutBack: t -= 1f; return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
				default: return -t * (t - 2f);
			}
		}
	}

	public abstract class Tweener : Tween { }

	// a value tween: start values taken when it starts; speed-based turns the duration into a speed
	internal sealed class ValueTweener : Tweener
	{
		readonly Action mStart;
		readonly Action<float> mApply;
		readonly Func<float> mDistance;

		internal ValueTweener(object target, float duration, Action start, Action<float> apply, Func<float> distance) {
			this.target = target;
			this.duration = duration;
			mStart = start;
			mApply = apply;
			mDistance = distance;
		}

		protected override void Startup() {
			mStart();
			if (speedBased && parent == null)
				duration = duration > 0f ? mDistance() / duration : 0f;
		}

		protected override void Apply(float t) { mApply(Eval(t)); }
	}

	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> mItems = new List<KeyValuePair<float, Tween>>();

		internal void Add(Tween t) {
			DOTween.Remove(t);
			t.parent = this;
			mItems.Add(new KeyValuePair<float, Tween>(duration, t));
			duration += t.delay + t.duration;
		}

		protected override void Startup() { }

		/// <summary>
		/// The Sequence's own ease is never passed through Eval here, so SetEase on a Sequence has
		/// no effect; in DOTween, a Sequence's ease shapes the whole sequence.
		/// </summary>
		protected override void Apply(float t) {
			float time = t * duration;
			foreach (KeyValuePair<float, Tween> it in mItems) {
				float local = time - it.Key - it.Value.delay;
				if (local >= 0f && !it.Value.complete)
					it.Value.Goto(local);
			}
		}
	}
}
