// Stand-in for NGUI: UIInput, a text input field; src only fetches it to hand it to Lua.
using UnityEngine;

public class UIInput : MonoBehaviour
{
}
