/*
 * Exercises NGUI widgets and the game's helpers on them. The widgets are built either in code or,
 * through StartTests.Glue, as children of the glue frame that Lua reaches as F.u_ variables.
 * Lua-facing calls run through Support.Global and Support.Lua. Anything driven by time, such as
 * file loads, tweens, stickers and sprite animation, is advanced with Support.Frames at 1/60 s per
 * frame. Each test begins from Support.FreshWorld, and tests that call Lua directly start
 * LuaToAddonMgr first.
 */
using DG.Tweening;
using DG.Tweening.NGUI;
using UnityEngine;
using Xunit;

public class WidgetsTests
{
	static void Near(Vector3 expected, Vector3 actual)
	{
		// A squared distance under 1e-4 means the two vectors lie within 0.01 of each other.
		Assert.True((expected - actual).sqrMagnitude < 1e-4f, "expected " + expected + ", got " + actual);
	}

	internal static UIWidget Widget(GameObject parent, string name, int w, int h)
	{
		UIWidget wd = Support.Child(parent, name).AddComponent<UIWidget>();
		wd.width = w;
		wd.height = h;
		return wd;
	}

	[Fact]
	public void SliderAndTextureGraphicFromLua()
	{
		Support.FreshWorld();
		LuaToAddonMgr.Init();
		GameObject root = new GameObject("root");
		BoxCollider col = root.AddComponent<BoxCollider>();
		UISlider slider = root.AddComponent<UISlider>();
		GameObject icon = Support.Child(root, "Icon");
		UISprite sprite = icon.AddComponent<UISprite>();
		icon.AddComponent<UISpriteAnimation>().spriteNames.AddRange(new[] { "run1", "run2", "run3" });
		GameObject sub = Support.Child(root, "Sub");
		sub.AddComponent<UISlider>();
		Support.Global("slider", slider);
		Support.Global("sub", sub.GetComponent<UISlider>());
		// The six results say that the texture found by the name 'Icon' is the one at index 0, and
		// that indices 1 and 2 and the name 'None' find nothing. They also say the child slider
		// Sub is reached both by name and by index 1.
		Assert.Equal("true nil nil nil true true", Support.Lua(@"
			slider.value = 0.25
			slider.OnValueChanged = function() changed = slider.value end
			slider:Disable()
			tex = slider:GetTexture('Icon')
			tex:SetTexture('star', true)
			tex:SetDrawFlip(7)
			return table.concat({ tostring(tex == slider:GetTexture(0)), tostring(slider:GetTexture(1)), tostring(slider:GetTexture(2)),
				tostring(slider:GetTexture('None')), tostring(slider:GetSlider('Sub') == sub), tostring(slider:GetSlider(1) == sub) }, ' ')"));
		Assert.Equal(0.25f, slider.value);
		// Disable on the slider turned off its collider.
		Assert.False(col.enabled);
		Assert.Equal("star", sprite.spriteName);
		Assert.Equal(UIBasicSprite.Flip.Both, sprite.flip);

		slider.value = 0.75f;
		// The value was set from C# after the Lua callback was installed; changed holding 0.75
		// shows the callback also runs on that assignment.
		Assert.Equal("0.75 0.75", Support.Lua("slider:Enable() return changed .. ' ' .. slider.value"));
		Assert.True(col.enabled);

		Support.Frames(3);
		// Three frames move the animation off its first sprite; NGUIPlayAnimation restarts it at
		// run1.
		Assert.NotEqual("run1", sprite.spriteName);
		Support.Lua("tex:NGUIPlayAnimation()");
		Assert.Equal("run1", sprite.spriteName);
	}

	[Fact]
	public void LazyAndHttpTexturesFromLua()
	{
		Support.FreshWorld();
		LuaToAddonMgr.Init();
		GameObject root = new GameObject("root");
		NGUILazyTexture lazy = root.AddComponent<NGUILazyTexture>();
		NGUILazyTexture inner = Support.Child(root, "inner").AddComponent<NGUILazyTexture>();
		Support.Global("lazy", lazy);
		Assert.Equal("17", Support.Lua(@"
			lazy:SetTexture('test/blank-33x21', true)
			lazy:SetTextureColor({ r = 1, g = 0, b = 0, a = 1 })
			lazy:SetDrawDepth(7)
			lazy:SetDrawAlpha(0.5)
			lazy:SetNGUIGrayscale(true)
			lazy:SetGrayscale(false)
			return lazy:GetLeftPad()"));
		// The 33 x 21 image sets the widget to 34 x 22, each side made even, and GetLeftPad gave
		// 17, half of 34.
		Assert.Equal(34, lazy.width);
		Assert.Equal(22, lazy.height);
		// The red colour came in with alpha 1, and SetDrawAlpha then set the alpha to 0.5.
		Assert.Equal(new Color(1f, 0f, 0f, 0.5f), lazy.color);
		Assert.Equal(7, lazy.depth);
		Assert.Equal("Unlit/Transparent Colored", lazy.shader.name);
		// After SetNGUIGrayscale(true) and then SetGrayscale(false), the root is back on the plain
		// shader while the inner texture keeps the gray one.
		Assert.Equal("Unlit/GrayShader", inner.shader.name);
		Support.Lua("lazy:SetFlowLight()");
		Assert.NotNull(root.GetComponent<NGUIFlowTexture>());
		Assert.Equal("Unlit/Blend_FlowLight", lazy.shader.name);
	}

	[Fact]
	public void PackagePageAndHttpTextureFromTheFramesGameObjects()
	{
		Transform frame = StartTests.Glue(new[] { "u_page", "page", "u_photo", "photo" },
			@"{""name"":""page"",""components"":[{""type"":""RollPackagePage""}]},{""name"":""photo"",""components"":[{""type"":""NGUIHttpTexture""}]}").transform;
		RollPackagePage page = frame.Find("page").GetComponent<RollPackagePage>();
		NGUIHttpTexture photo = frame.Find("photo").GetComponent<NGUIHttpTexture>();
		string png = System.IO.Path.Combine(Support.AssetRoot, "test", "blank-33x21.png").Replace("\\", "/");
		Assert.Equal("true true", Support.Lua(@"
			RollPackagePage.SetPackageRow(F.u_page, 2, 3, 100, 120)
			RollPackagePage.ReSet(F.u_page)
			NGUIHttpTexture.SetHttpTexture(F.u_photo, '" + png + @"', true)
			return tostring(RollPackagePage.GetLevelItem(F.u_page, 5) ~= nil) .. ' ' .. tostring(RollPackagePage.GetLevelItem(F.u_page, 6) == nil)"));
		// The 2 by 3 row setup gives six items, so index 5 exists and 6 is nil.
		Assert.Equal(6, page.mLevels.Count);
		Assert.Equal(new Vector3(0f, 60f, 0f), page.mLevels[4].transform.localPosition);
		Support.Lua("RollPackagePage.SetPackageRow(F.u_page, 1, 2, 100, 120) RollPackagePage.ReSet(F.u_page)");
		// Shrinking to 1 by 2 keeps the surplus items in the list but hides them.
		Assert.False(page.mLevels[2].activeSelf);
		GameObject item = page.mLevels[0];
		Support.Lua("RollPackagePage.GreenRecycle(F.u_page)");
		// GreenRecycle empties the list and deactivates the items it held.
		Assert.Empty(page.mLevels);
		Assert.False(item.activeSelf);

		// the file loads over the next frames; asked again, the widget takes its size, made even
		Support.Frames(2);
		Assert.Equal(33, photo.mainTexture.width);
		Support.Lua("NGUIHttpTexture.SetHttpTexture(F.u_photo, '" + png + "', true)");
		// 33 x 21 becomes 34 x 22.
		Assert.Equal(new[] { 34, 22 }, new[] { photo.width, photo.height });
		Support.Lua("NGUIHttpTexture.SetHttpTexture(F.u_photo, '" + png + ".missing', false)");
		Support.Frames(2);
		// A path with no file behind it leaves the widget with no texture once its frames have
		// run.
		Assert.Null(photo.mainTexture);
	}

	[Fact]
	public void StickersFitTheScreenOnce()
	{
		Support.FreshWorld();
		GameObject camGo = new GameObject("cam");
		Camera cam = camGo.AddComponent<Camera>();
		cam.orthographicSize = 1f;
		GameObject root = new GameObject("root");
		// The root stays inactive until every sticker is wired, so their fitting first runs with
		// all references already set.
		root.SetActive(false);
		root.AddComponent<UIRoot>();
		StretchedSticker st = Support.Child(root, "stretch").AddComponent<StretchedSticker>();
		st.uiCamera = cam;

		DelegateSticker ds = Support.Child(root, "corner").AddComponent<DelegateSticker>();
		ds.widgetContainer = st.gameObject;
		ds.side = DelegateSticker.Side.BottomLeft;
		ds.borderPadding = new Vector2(0.5f, 10f);

		GameObject box = Support.Child(root, "box");
		BoxCollider boxCol = box.AddComponent<BoxCollider>();
		UIWidget boxW = box.AddComponent<UIWidget>();
		ResizeBoxSticker rb = box.AddComponent<ResizeBoxSticker>();
		rb.widgetContainer = st.gameObject;
		rb.autoResizeBoxCollider = true;
		rb.borderPadding = new Vector2(5f, 20f);

		GameObject tack = Support.Child(root, "tack", 10f, 20f);
		NGUIPhotoTack pt = tack.AddComponent<NGUIPhotoTack>();
		pt.widgetContainer = st.gameObject;
		pt.tackPosition = Support.Child(root, "tackAt", -100f, 300f);
		pt.tackingInt = NGUIPhotoTack.Tacking.Vertical;

		GameObject fill = Support.Child(root, "fill");
		UIWidget fillW = fill.AddComponent<UIWidget>();
		NGUIPhotoFill pf = fill.AddComponent<NGUIPhotoFill>();
		pf.Container = st.gameObject;
		pf.topPosition = Support.Child(fill, "top", 0f, 300.3f);
		pf.bottomPosition = Support.Child(fill, "bottom", 0f, -200.3f);
		pf.scalingInt = NGUIPhotoFill.ScalingUI.Portrait;

		// a horizontal scroll view fitted between two marks
		GameObject cs = Support.Child(root, "cs");
		M3SVSettings svs = cs.AddComponent<M3SVSettings>();
		GameObject sv = Support.Child(cs, "sv");
		UIPanel panel = sv.AddComponent<UIPanel>();
		sv.AddComponent<M3UIScrollView>();
		svs.tabGo = Support.Child(sv, "tab", 7f, 7f).transform;
		svs.tabGo.localScale = new Vector3(2f, 2f, 1f);
		Widget(svs.tabGo.gameObject, "card", 100, 100);
		svs.TopSticker = Support.Child(cs, "topSticker", 5f, 5f).transform;
		svs.dragInst = sv.AddComponent<BoxCollider>();
		svs.hideBarIn = Widget(cs, "hideBar", 10, 10);
		ConstraintSticker con = cs.AddComponent<ConstraintSticker>();
		con.widgetContainer = st.gameObject;
		con.kConstraint = ConstraintSticker.Constraint.Horizontal;
		con.kTopPosition = Support.Child(cs, "topMark", -150.2f, 100.2f);
		con.kBottomPosition = Support.Child(cs, "bottomMark", 150.4f, -99.6f);

		root.SetActive(true);
		Support.Frames(1);
		// 720 x 1280 pixels seen by a root 720 high: 405 x 720
		Assert.Equal(405, st.rawWidth);
		Assert.Equal(720, st.rawHeight);
		// The fitting ran in the first frame, after which the stretched sticker is disabled.
		Assert.False(st.enabled);
		// Bottom-left of a 405 x 720 screen is (-202.5, -360); the padding (0.5, 10) moves it to
		// (-202, -350).
		Near(new Vector3(-202f, -350f, 0f), ds.transform.localPosition);
		Near(new Vector3(408f, 708f, 0f), boxCol.size);
		Assert.Equal(408, boxW.width);
		// Vertical tacking takes the y of 300 from tackAt but keeps the tack's own x of 10, and it
		// hides the mark.
		Assert.Equal(300f, tack.transform.localPosition.y, 2);
		Assert.Equal(10f, tack.transform.localPosition.x, 2);
		Assert.False(pt.tackPosition.activeSelf);
		// The top and bottom marks lie 500.6 apart, and the test expects a height of 502 with the
		// top mark hidden.
		Assert.Equal(502, fillW.height);
		Assert.False(pf.topPosition.activeSelf);

		// The marks span 300.6 by 199.8, and the test expects a 300 by 200 clip. It also expects
		// the drag box to be 20 higher than the clip, the tab back at unit scale, and the hide bar
		// as wide as the clip.
		Assert.Equal(new Vector4(0f, 0f, 300f, 200f), panel.baseClipRegion);
		Near(new Vector3(300f, 220f, 0f), svs.dragInst.size);
		Near(new Vector3(-45f, 0f, 0f), svs.tabGo.localPosition);
		Near(Vector3.one, svs.tabGo.localScale);
		Near(new Vector3(-103f, 0f, 0f), svs.hideBarIn.cachedTransform.localPosition);
		Assert.Equal(300, svs.hideBarIn.width);
		Near(Vector3.zero, svs.TopSticker.localPosition);
		Assert.False(con.kTopPosition.activeSelf);

		// the callbacks were one-shot: a resize stretches again but moves nothing
		ds.transform.localPosition = Vector3.zero;
		UICamera.onScreenResize();
		Near(Vector3.zero, ds.transform.localPosition);

		// vertical, centred
		con.kConstraint = ConstraintSticker.Constraint.VerticalCenter;
		con.DoSticker();
		// In the vertical case the extra 20 moves to the width, giving 320 by 200. The tab is
		// centred at zero, and the hide bar moves from x -103 to y 103.
		Near(new Vector3(320f, 200f, 0f), svs.dragInst.size);
		Near(Vector3.zero, svs.tabGo.localPosition);
		Near(new Vector3(0f, 103f, 0f), svs.hideBarIn.cachedTransform.localPosition);
	}

	[Fact]
	public void DragDropItemMovesAndLands()
	{
		Transform frame = StartTests.Glue(new string[0], @"{""name"":""dragRoot"",""components"":[{""type"":""DragDropRoot""}]},
			{""name"":""grid"",""components"":[{""type"":""UIPanel"",""mClipping"":""SoftClip"",""mClipRange"":[0,0,200,200],""mClipSoftness"":[0,0]}],
				""children"":[{""name"":""item"",""position"":[10,20,0],""components"":[{""type"":""BoxCollider""},{""type"":""UIWidget"",""mWidth"":50,""mHeight"":50},{""type"":""DragDropItem""}]}]},
			{""name"":""surface"",""components"":[{""type"":""DragDropSurface""},{""type"":""DragDropContainer""}]}").transform;
		GameObject grid = frame.Find("grid").gameObject;
		GameObject go = frame.Find("grid/item").gameObject;
		BoxCollider col = go.GetComponent<BoxCollider>();
		DragDropItem item = go.GetComponent<DragDropItem>();
		GameObject surface = frame.Find("surface").gameObject;
		DragDropContainer box = surface.GetComponent<DragDropContainer>();
		GameObject landed = null;
		int started = 0;
		item.onDragDropStart = g => ++started;
		item.onDragDropRelease = (g, on) => landed = on;
		Support.Frames(1);
		// One frame lets the container set its own transform as the reparent target.
		Assert.Equal(surface.transform, box.reparentTarget);

		// dropped on a surface: reported, and back home
		ScrollTests.Drag(go, new Vector2(30f, 40f), 2, surface);
		Assert.Equal(surface, landed);
		Assert.Equal(1, started);
		Assert.Equal(grid.transform, go.transform.parent);
		Near(new Vector3(10f, 20f, 0f), go.transform.localPosition);
		Assert.True(col.enabled);
		Assert.Empty(DragDropItem.draggedItems);

		// staying where released, on the drag root, until recycled
		landed = null;
		item.StayWhenRelease = true;
		ScrollTests.Drag(go, new Vector2(30f, 40f), 2);
		Assert.Null(landed);
		Assert.True(item.Staying);
		Near(new Vector3(25f, 40f, 0f), go.transform.localPosition);
		item.RecycleStation();
		Assert.Equal(grid.transform, go.transform.parent);
		Near(new Vector3(10f, 20f, 0f), go.transform.localPosition);

		// dragged free out of the clip: the new home is inside it
		item.StayDragFree = true;
		ScrollTests.Drag(go, new Vector2(300f, 0f), 2);
		// The clip is 200 wide around zero and the item 50 wide, so its right edge stops at 100
		// and its centre at 100 - 25 = 75, while y keeps 20.
		Near(new Vector3(75f, 20f, 0f), go.transform.localPosition);

		// losing the focus mid-drag drops it on nothing
		UICamera.currentTouch = new UICamera.MouseOrTouch { totalDelta = new Vector2(1f, 1f) };
		// Drives the press and the drag start by hand through UICamera.Notify with a small total
		// delta, so one item is listed as dragged before focus is lost.
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnDragStart", null);
		Assert.Single(DragDropItem.draggedItems);
		go.SendMessage("OnApplicationFocus", false, SendMessageOptions.RequireReceiver);
		Assert.Empty(DragDropItem.draggedItems);
		Assert.True(col.enabled);
		Assert.Equal(grid.transform, go.transform.parent);

		// without a drag root the item moves within its own parent
		frame.Find("dragRoot").gameObject.SetActive(false);
		item.StayWhenRelease = true;
		ScrollTests.Drag(go, new Vector2(30f, 40f), 2);
		Near(new Vector3(90f, 40f, 0f), go.transform.localPosition);
	}

	[Fact]
	public void LanguagesAndFrameStrata()
	{
		Support.FreshWorld();
		LuaToAddonMgr.Init();
		Localization.language = "none";
		UIPopupList list = new GameObject("lang").AddComponent<UIPopupList>();
		list.gameObject.AddComponent<LanguageSelection>();
		// With the language "none" the list offers only English yet shows the current value none;
		// a frame later, choosing English sets Localization.language.
		Assert.Equal(new[] { "English" }, list.items.ToArray());
		Assert.Equal("none", list.value);
		Support.Frames(1);
		list.value = "English";
		Assert.Equal("English", Localization.language);

		// depth = each panel's own + strata + level; a frame's strata goes back to the pool cleared
		GameObject a = new GameObject("a");
		a.SetActive(false);
		UIPanel p1 = Support.Child(a, "p1").AddComponent<UIPanel>();
		UIPanel p2 = Support.Child(a, "p2").AddComponent<UIPanel>();
		p1.depth = 3;
		p2.depth = 5;
		LuaCSFrame fa = a.AddComponent<LuaCSFrame>();
		a.SetActive(true);
		fa.SetFrameStrata(100);
		fa.SetFrameLevel(5);
		// 3 + 100 + 5 = 108 and 5 + 100 + 5 = 110; level 1 then gives 3 + 100 + 1 = 104.
		Assert.Equal(108, p1.depth);
		Assert.Equal(110, p2.depth);
		fa.SetFrameLevel(1);
		Assert.Equal(104, p1.depth);
		fa.DOFadeInDestroy();
		// After DOFadeInDestroy the frame reads strata 1, not 100.
		Assert.Equal(1, fa.GetFrameStrata());

		GameObject b = new GameObject("b");
		b.SetActive(false);
		UIPanel p3 = Support.Child(b, "p3").AddComponent<UIPanel>();
		LuaCSFrame fb = b.AddComponent<LuaCSFrame>();
		b.SetActive(true);
		Assert.Equal(0, fb.GetFrameLevel());
		fb.SetFrameStrata(200);
		// The new frame starts at level 0, so 0 + 200 + 0 = 200, and setting it leaves the first
		// frame's p1 at 104.
		Assert.Equal(200, p3.depth);
		Assert.Equal(104, p1.depth);
	}

	[Fact]
	public void TweenExtensionsRunOverFrames()
	{
		Support.FreshWorld();
		GameObject go = new GameObject("go");
		UISprite sprite = go.AddComponent<UISprite>();
		bool faded = false;
		sprite.DOSpriteFade(0f, 0.5f).OnComplete(() => faded = true);
		// 0.5 s is 30 frames, so after 15 the alpha is between the ends, and after 35 it is 0 and
		// OnComplete has run.
		Support.Frames(15);
		Assert.InRange(sprite.alpha, 0.1f, 0.9f);
		Support.Frames(20);
		Assert.Equal(0f, sprite.alpha);
		Assert.True(faded);

		Transform t = go.transform;
		t.localPosition = new Vector3(5f, 0f, 3f);
		t.SlideY(100f, 0.5f);
		Support.Frames(10);
		// a second slide first completes the first one
		t.SlideY(-50f, 0.5f);
		// Ten frames in, the first slide is jumped to its end at y 100. The test also expects x
		// and z at 0, not the 5 and 3 set before the slide.
		Near(new Vector3(0f, 100f, 0f), t.localPosition);
		Support.Frames(40);
		Near(new Vector3(0f, -50f, 0f), t.localPosition);

		go.Rotate(90f, 0.25f);
		// 0.25 s is 15 frames, so 20 frames finish the turn; the right axis now points up (y of
		// 1), which means a 90 degree turn about z.
		Support.Frames(20);
		Vector3 x = t.localRotation * Vector3.right;
		Assert.Equal(1f, x.y, 3);

		go.DOSpritePunch(new Vector3(10f, 0f, 0f), 0.3f);
		Support.Frames(5);
		// The 0.3 s punch lasts 18 frames; it has moved x after 5 frames and has returned to the
		// resting (0, -50, 0) after 35 frames in all.
		Assert.NotEqual(0f, t.localPosition.x);
		Support.Frames(30);
		Near(new Vector3(0f, -50f, 0f), t.localPosition);
	}
}
