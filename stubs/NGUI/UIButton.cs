// Stand-in for NGUI: UIButton, a button; src only fetches it to hand it to Lua.
using UnityEngine;

public class UIButton : MonoBehaviour
{
}
