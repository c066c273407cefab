using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;


namespace AnimationOrTween
{
}
