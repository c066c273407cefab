using UnityEngine;
using Xunit;
public class PuzzleDbg
{
	static void T(string s) { System.IO.File.AppendAllText("/tmp/pb/G/trace.txt", s + "\n"); }
	[Fact]
	public void Dbg()
	{
		PuzzleTestsAccess.Open1();
		var board = RollPuzzle.main.mBoard;
		var toy = RollToyBar.instance.mToys[0];
		var go = toy.gameObject;
		var cam = UICamera.currentCamera;
		T("cam " + (cam != null) + " toy world " + go.transform.position + " parent " + go.transform.parent.name + " board " + board.transform.position + " lossy " + board.transform.lossyScale);
		UICamera.currentTouchID = 0;
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = cam.WorldToScreenPoint(go.transform.position) };
		UICamera.lastHit = new RaycastHit { point = go.transform.position };
		T("screen " + UICamera.currentTouch.pos + " dragroot " + (DragDropRoot.root != null));
		UICamera.Notify(go, "OnPress", true);
		T("after press parent " + go.transform.parent.name + " cur " + (board.mCurrentRoot == toy) + " state " + board.mInputState);
		UICamera.Notify(go, "OnDragStart", null);
		Vector3 target = board.transform.TransformPoint(RollTile.GetPos(1, 0, 4));
		Vector2 pos = cam.WorldToScreenPoint(target);
		UICamera.currentTouch.delta = pos - UICamera.currentTouch.pos;
		UICamera.currentTouch.totalDelta += UICamera.currentTouch.delta;
		UICamera.currentTouch.pos = pos;
		UICamera.Notify(go, "OnDrag", UICamera.currentTouch.delta);
		T("target " + target + " pos " + pos + " toy now " + go.transform.position + " shadow " + board.mLastFixedShadowPoint + " dash " + board.mDashBound.activeSelf);
		UICamera.Notify(go, "OnDragEnd", null);
		UICamera.Notify(go, "OnPress", false);
		T("at10 " + board.GetAt(1, 0).GetOrientation());
	}
}
