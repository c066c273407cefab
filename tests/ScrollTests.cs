/*
 * Tests the scroll views bound through Lua. Drag sends a UICamera press, a drag split into equal
 * steps, and a release. Open builds a frame with a four-cell vertical list and two endless views,
 * one horizontal and one vertical, sharing an inactive surface prefab. Each test sets the views up
 * from Lua, then drags them or calls their methods and reads positions back from the transforms.
 * Frames are stepped where a glide or a spring needs time.
 */
using UnityEngine;
using Xunit;

public class ScrollTests
{
	// a touch pressing go at the screen centre, moved by `by` UI units in steps, released over dropOn
	internal static void Drag(GameObject go, Vector2 by, int steps, GameObject dropOn = null)
	{
		UICamera.currentTouchID = -1;
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) };
		UICamera.hoveredObject = go;
		UICamera.lastHit = new RaycastHit { point = UICamera.currentCamera.transform.position };
		UICamera.Notify(go, "OnPress", true);
		// Dividing by pixelSizeAdjustment turns UI units into screen pixels, and dividing by steps
		// spreads them evenly. With an adjustment of 1, by (0, 60) over 3 steps moves 20 per step.
		Vector2 d = by * (1f / steps / M5UI2DParent.GetNGUIRoot().pixelSizeAdjustment);
		for (int i = 0; i < steps; ++i)
		{
			UICamera.currentTouch.delta = d;
			UICamera.currentTouch.totalDelta += d;
			UICamera.currentTouch.pos += d;
			// OnDragStart is sent after the first delta is applied, so the drag begins with the
			// touch already moved.
			if (i == 0)
				UICamera.Notify(go, "OnDragStart", null);
			UICamera.Notify(go, "OnDrag", d);
		}
		// The hovered object switches to dropOn before release, so a drop handler sees where the
		// touch ended; null drops on nothing.
		UICamera.hoveredObject = dropOn;
		UICamera.Notify(go, "OnDragEnd", null);
		UICamera.Notify(go, "OnPress", false);
	}

	// the glue frame with a vertical list of four cells (u_list, u_cell1) and a horizontal endless view (u_pages) whose
	// surface prefab is an inactive child
	static LuaCSFrame Open()
	{
		// The string pairs map u_list, u_cell1, u_pages and u_rows to paths in the built frame,
		// and the Lua chunks reach them as fields.
		return StartTests.Glue(new[] { "u_list", "sv", "u_cell1", "sv/tab/cell1", "u_pages", "pages", "u_rows", "rows" }, @"
			{""name"":""sv"",""components"":[{""type"":""UIPanel"",""mClipRange"":[0,0,200,300],""mClipSoftness"":[0,0]},
				{""type"":""M3UIScrollView"",""side"":""Vertical""},{""type"":""BoxCollider""},{""type"":""M3SVSettings"",""tabGo"":""sv/tab""}],
				""children"":[{""name"":""tab"",""components"":[{""type"":""M3UIScrollObjects"",""padding"":5}],""children"":[
					{""name"":""cell0"",""components"":[{""type"":""UIWidget""}]},{""name"":""cell1"",""components"":[{""type"":""UIWidget""}]},
					{""name"":""cell2"",""components"":[{""type"":""UIWidget""}]},{""name"":""cell3"",""components"":[{""type"":""UIWidget""}]}]}]},
			{""name"":""pages"",""components"":[{""type"":""UIPanel"",""mClipRange"":[0,0,400,300],""mClipSoftness"":[0,0]},
				{""type"":""M3UIScrollView"",""side"":""Horizontal""},{""type"":""BoxCollider""},{""type"":""M3SVSettings"",""tabGo"":""pages/tab""}],
				""children"":[{""name"":""tab"",""components"":[{""type"":""M3UIScrollEndless"",""PrefabSurf"":""surf"",""SURFACE_NUM"":5}]}]},
			{""name"":""rows"",""components"":[{""type"":""UIPanel"",""mClipRange"":[0,0,300,400],""mClipSoftness"":[0,0]},
				{""type"":""M3UIScrollView"",""side"":""Vertical""},{""type"":""BoxCollider""},{""type"":""M3SVSettings"",""tabGo"":""rows/tab""}],
				""children"":[{""name"":""tab"",""components"":[{""type"":""M3UIScrollEndless"",""PrefabSurf"":""surf"",""SURFACE_NUM"":5,""side"":""Vertical""}]}]},
			{""name"":""surf"",""active"":false,""components"":[{""type"":""ScrollSurface""}],""children"":[
				{""name"":""card"",""components"":[{""type"":""UIWidget"",""mWidth"":180,""mHeight"":250}]},
				{""name"":""badge"",""active"":false,""components"":[{""type"":""UIWidget"",""mWidth"":10,""mHeight"":10}]}]}");
	}

	[Fact]
	public void ScrollObjectsStackDragGlideAndSpringBack()
	{
		M3UIScrollView sv = Open().transform.Find("sv").GetComponent<M3UIScrollView>();
		GameObject tab = sv.transform.Find("tab").gameObject;
		// Expected: nil for the frame root, which holds no scroll objects, and 4 cells. Cell 1 is
		// the bound u_cell1, so indexes start at 0, and index 4 is past the end. The three
		// callbacks count drag starts, moves and ends.
		Assert.Equal("nil 4 true nil", Support.Lua(@"
			so = ScrollView.GetScrollObjects(F.u_list)
			so:Init()
			so:RepositionNow()
			starts, moves, ends = 0, 0, 0
			so.OnDragWhenStarted = function() starts = starts + 1 end
			so.OnDragWithinBounds = function() moves = moves + 1 end
			so.OnDragWhenFinished = function() ends = ends + 1 end
			so:SetRestrictBounds(true)
			return tostring(ScrollView.GetScrollObjects(F.gameObject)) .. ' ' .. so:GetCellCount() .. ' ' .. tostring(so:GetCell(1) == F.u_cell1) .. ' ' .. tostring(so:GetCell(4))"));
		Transform t = tab.transform;
		// After RepositionNow the cells sit at y 0, -115, -225 and -335.
		Assert.Equal(new[] { 0f, -115f, -225f, -335f }, new[] { t.GetChild(0).localPosition.y, t.GetChild(1).localPosition.y, t.GetChild(2).localPosition.y, t.GetChild(3).localPosition.y });
		// the content (50 .. -385) is pulled up within the clip (150 .. -150)
		Assert.Equal(100f, t.localPosition.y);
		// The content top at 50 is raised by 100 to meet the clip top at 150, so ConstrainOffset
		// has nothing left to correct.
		Assert.Equal("0", Support.Lua("return so:ConstrainOffset().y"));

		// A vertical view uses only the y part: moving 60 up takes the content from 100 to 160,
		// and x stays 0. Momentum then glides it further over 60 frames.
		Drag(sv.gameObject, new Vector2(40f, 60f), 3);
		Assert.Equal(160f, t.localPosition.y, 3);
		Assert.Equal(0f, t.localPosition.x);
		Support.Frames(60);
		float glided = t.localPosition.y;
		Assert.True(glided > 170f && glided < 200f, "glide " + glided);

		// dragged past the end: springs back until the last cell's edge meets the clip's
		Drag(sv.gameObject, new Vector2(0f, 150f), 5);
		Support.Frames(90);
		// Content bottom -385 plus 235 gives -150, the clip's lower edge.
		Assert.Equal(235f, t.localPosition.y, 1);
		// each move of the content reaches Lua, the drags' and the glide's
		Assert.Equal("2 true 2", Support.Lua("return starts .. ' ' .. tostring(moves > 8) .. ' ' .. ends"));

		// RestrainScroll(2) raises the content by cell 2's depth, 225, and ResetPosition returns
		// it to 0.
		Support.Lua("so:RestrainScroll(2)");
		Assert.Equal(225f, t.localPosition.y);
		Support.Lua("so:ResetPosition()");
		Assert.Equal(0f, t.localPosition.y);
	}

	static M3UIScrollEndless Endless(out M3UIScrollView sv)
	{
		sv = Open().transform.Find("pages").GetComponent<M3UIScrollView>();
		return sv.transform.Find("tab").GetComponent<M3UIScrollEndless>();
	}

	static string Gids(M3UIScrollEndless se)
	{
		string s = "";
		// Lists each surface's gid in tab order, with a dash after inactive ones.
		foreach (ScrollSurface surf in se.GetTab())
			s += surf.gid + (surf.gameObject.activeSelf ? " " : "- ");
		return s.Trim();
	}

	[Fact]
	public void ScrollEndlessPagesCentresAndRestrains()
	{
		M3UIScrollView sv;
		M3UIScrollEndless se = Endless(out sv);
		// Capacity 3 on five surfaces leaves surfaces 3 and 4 inactive, and a spacing of 200 puts
		// surface 2 at x 400. The wheel factor, momentum and gap set from Lua are read back from
		// the components, and centred is still nil after setup.
		Assert.Equal("5 3 nil", Support.Lua(@"
			ScrollView.SetCardSpacing(F.u_pages, 200)
			ScrollView.SetScrollWheelFactor(F.u_pages, 0.5)
			se = ScrollView.GetScrollEndless(F.u_pages)
			se:Init()
			se:SetCapacity(3)
			se.OnDragingPage = function(page) centred = page end
			se:SetDragMomentum(50)
			se:SetGapOnSurface(30)
			return #se:GetTab() .. ' ' .. se.GO_capa .. ' ' .. tostring(centred)"));
		Assert.Equal(0.5f, sv.scrollWheelFactor);
		Assert.Equal(50f, sv.momentumAmount);
		Assert.Equal(30, se.GapOnSurf);
		Assert.Equal("0 1 2 3- 4-", Gids(se));
		Transform s2 = se.GetTab()[2].transform;
		Assert.Equal(400f, s2.localPosition.x);

		// SetCenterOnIndex reports the page through OnDragingPage only when a callback is set. The
		// content then moves over 60 frames until surface 2 sits at 0.
		Assert.Equal("2", Support.Lua("se:SetCenterOnIndex(2) return centred"));
		Assert.Equal("nil", Support.Lua("centred = nil se.OnDragingPage = nil se:SetCenterOnIndex(2) return tostring(centred)"));
		Support.Frames(60);
		Assert.Equal(0f, s2.localPosition.x, 1);
		Support.Lua("se:ResetPosition()");
		Assert.Equal(400f, s2.localPosition.x);

		// a capacity past the surfaces pages them; a restrained page sits in the middle, at 0
		se.GetTab()[1].transform.GetChild(0).gameObject.SetActive(false);
		// With page 10 in the middle slot, the surfaces hold pages 8 to 12. The refresh turns the
		// hidden card back on, and the badge stays inactive.
		Support.Lua("se:SetCapacity(20) se:RestrainScroll(10)");
		Assert.Equal("8 9 10 11 12", Gids(se));
		Assert.Equal(0f, s2.localPosition.x);
		Assert.True(se.GetTab()[1].transform.GetChild(0).gameObject.activeSelf);
		Assert.False(se.GetTab()[1].transform.GetChild(1).gameObject.activeSelf);

		// centred on a child with more pages than surfaces, a drag's end centres the nearest surface
		Support.Lua("se.OnDragingPage = function(page) centred = page end se:SetCenterOnChild(true)");
		// Page 10 sits at 0 and page 11 at 200; moving 150 left puts them at -150 and 50, so page
		// 11 is nearest the centre and is reported.
		Drag(sv.gameObject, new Vector2(-150f, 0f), 4);
		Assert.Equal("11", Support.Lua("return tostring(centred)"));
		GameObject rows = sv.transform.parent.Find("rows").gameObject;
		// The vertical endless view gets the same setup. After a small drag and 60 frames to
		// settle, a drag of 150 up must centre row 1.
		Support.Lua("ScrollView.SetCardSpacing(F.u_rows, 200) re = ScrollView.GetScrollEndless(F.u_rows) re:Init() re:SetCapacity(20) re:SetCenterOnChild(true) re.OnDragingPage = function(page) row = page end");
		Drag(rows, new Vector2(0f, -10f), 2);
		Support.Frames(60);
		Drag(rows, new Vector2(0f, 150f), 4);
		Assert.Equal("1", Support.Lua("return tostring(row)"));
	}

	[Fact]
	public void ScrollEndlessRecyclesSurfacesWhileDragged()
	{
		M3UIScrollView sv;
		M3UIScrollEndless se = Endless(out sv);
		Support.Lua("ScrollView.SetCardSpacing(F.u_pages, 200) se = ScrollView.GetScrollEndless(F.u_pages) se:Init() se:SetCapacity(20)");
		// the first surface passes two pages beyond the left edge: it goes after the last as page 5
		Drag(sv.gameObject, new Vector2(-750f, 0f), 16);
		// With a spacing of 200 and a 750 move left, surface 1 sits at 200 - 750 = -550. Surface
		// 0, now page 5, sits at 5 * 200 - 750 = 250.
		Assert.Equal("5 1 2 3 4", Gids(se));
		Assert.Equal(250f, se.GetTab()[0].transform.localPosition.x, 1);
		Assert.Equal(-550f, se.GetTab()[1].transform.localPosition.x, 1);

		// the glide pages on; the wheel pushes the content back to the start, where it stops at the edge
		Support.Frames(60);
		// A wheel amount of -48 must carry the content back to page 0, where surface 0 stops at
		// -110 and the surfaces hold pages 0 to 4 again.
		Support.Lua("se:SetDragScroll(-48)");
		Support.Frames(120);
		Assert.Equal("0 1 2 3 4", Gids(se));
		Assert.Equal(-110f, se.GetTab()[0].transform.localPosition.x, 1);
	}
}
