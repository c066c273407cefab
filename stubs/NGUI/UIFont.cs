// Stand-in for NGUI: UIFont, a bitmap font that labels refer to (it holds no glyphs here).
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
