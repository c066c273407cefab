// Stand-in for NGUI: UIToggle, a check box; src only fetches it to hand it to Lua.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
}
