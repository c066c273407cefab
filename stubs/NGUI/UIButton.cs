// Stand-in for NGUI: UIButton, a button whose onClick list runs when it gets OnClick (sent through UICamera).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected void OnClick() { EventDelegate.Execute(onClick); }
}
