/*
 * Wraps DOTween shortcuts for NGUI objects. Each Transform helper first completes any tween
 * already aimed at that transform, so a new call never runs alongside an older one. It then starts
 * a local-space move, rotate or punch. The widget fade tweens alpha through getter and setter
 * delegates instead.
 */
using UnityEngine;
using DG.Tweening;

namespace DG.Tweening.NGUI
{
	public static class DOTweenExtension
	{
		private static float AlphaGetter(this UIPanel panel)
		{
			return panel.alpha;
		}
		
		private static void AlphaSetter(this UIPanel panel, float alpha)
		{
			panel.alpha = alpha;
		}
		
		private static float AlphaGetter(this UIWidget sprite)
		{
			return sprite.alpha;
		}
		
		private static void AlphaSetter(this UIWidget sprite, float alpha)
		{
			sprite.alpha = alpha;
		}
		
		private static Color Color2Getter(this UIWidget sprite)
		{
			return sprite.color;
		}
		
		private static void Color2Setter(this UIWidget sprite, Color color)
		{
			sprite.color = color;
		}
		
		public static Tweener SlideY(
			this Transform trans, float yPos, float dur, Ease ease = Ease.OutQuad, float easeParam = 1.7f
		)
		{
			// Completing first snaps a running slide to its end, so this one starts from there.
			// Setting the target is what lets the next call's Complete find this tween.
			DOTween.Complete(trans);
			// The x and z coordinates are forced to 0; for example, yPos 50 ends at local (0, 50,
			// 0).
			return trans.DOLocalMove(new Vector3(0, yPos, 0), dur).SetEase(ease, easeParam).SetTarget(trans);
		}
		
		public static Tweener Rotate(this GameObject go, float eulerZ, float dur)
		{
			DOTween.Complete(go.transform);
			return go.transform.DOLocalRotate(new Vector3(0, 0, eulerZ), dur).SetTarget (go.transform);
		}
		
		public static Tweener DOSpritePunch(this GameObject go, Vector3 punch, float dur)
		{
			DOTween.Complete(go.transform);
			// The 0 is DOTween's vibrato count for the punch.
			return go.transform.DOPunchPosition(punch, dur, 0);
		}
		
		public static Tweener DOSpriteFade(this UIWidget sprite, float endValue, float dur)
		{
			// Alpha moves from its current value to endValue through AlphaGetter and AlphaSetter.
			// The widget is set as the target, so DOTween calls keyed on the widget can reach this
			// tween.
			return DOTween.To(sprite.AlphaGetter, sprite.AlphaSetter, endValue, dur).SetTarget(sprite);
		}
	}
}
