// Stand-in for NGUI: UIPopupList, a list of items with the chosen one as value; choosing calls onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	// The list whose onChange is running.
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			if (value == null) return;
			UIPopupList before = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = before;
		}
	}

	public void Clear() { items.Clear(); }
}
