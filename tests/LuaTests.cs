/*
 * Runs Lua chunks against the Lua bindings and checks both what each chunk returns and the Unity
 * objects it changed. Most tests call Start() first, which resets the world and builds the Lua
 * state. The chunks cover the string library additions, label and frame wrappers, a LuaCSFrame
 * whose addon module is served from asset text, and a ButtonCallLua driven by simulated UICamera
 * events. Some tests end by requiring lua_gettop to be zero, so a call path that leaves values on
 * the shared stack fails them.
 */
using System;
using LuaInterface;
using UnityEngine;
using Xunit;

// the Lua layer: each job runs from a Lua chunk on the state that LuaToAddonMgr.Init() makes
public class LuaTests
{
	/// <summary>
	/// The world is reset before the Lua state is built, so a test starts without objects or
	/// globals left by an earlier test.
	/// </summary>
	static void Start()
	{
		Support.FreshWorld();
		LuaToAddonMgr.Init();
	}

	/// <summary>
	/// The chunk returns 'ok' only if every check passes. eq raises at level 2, so its message
	/// points at the failing eq call and not into eq. The pcall checks expect a format with an
	/// unclosed brace, too-short input for an unpack, an unknown pack code and an oversized count
	/// to raise errors.
	/// </summary>
	[Fact]
	public void StringAdditions()
	{
		Start();
		// Worked cases: '\5' is binary 101, so bits 0 and 2 are set, bit 1 is clear and bit 8 lies
		// past the single byte. In merge, 255 under x4 gives 00ff, and -5 under d3 gives -005
		// after the literal dash. Doubled braces give a single brace. The UTF-8 length counts the
		// two-byte sequence as one character, so six bytes give 5. Packing 'abc' as s2 keeps only
		// 'ab'.
		Assert.Equal("ok", Support.Lua(@"
local function eq(a, b) if a ~= b then error(tostring(a) .. ' ~= ' .. tostring(b), 2) end end
local a, b, c = string.splitn('a,b;c,d', ',;', 3)
eq(a .. '|' .. b .. '|' .. c, 'a|b|c,d')
eq(select('#', string.splitn('x.y.z', '.')), 3)
eq(string.filename('a/b\\c.txt'), 'c.txt')
eq(string.filename('plain'), 'plain')
eq(string.head_of('abcdef', 'abc'), true)
eq(string.head_of('ab', 'abc'), false)
eq(string.tail_of('abcdef', 'def'), true)
eq(string.tail_of('abcdef', 'abd'), false)
eq(string.bit('\5', 0), true)
eq(string.bit('\5', 1), false)
eq(string.bit('\5', 2), true)
eq(string.bit('\5', 8), false)
eq(string.merge('{0}-{1:d3}-{2:x4}-{2:X}-{{x}}-{3:d3}', 'a', 7, 255, -5), 'a-007-00ff-FF-{x}--005')
eq(string.merge('{1}{0}', {'p', 'q'}), 'qp')
eq(string.merge('none'), 'none')
eq(pcall(string.merge, '{0', 'a'), false)
local t = {}
string.buffer_append(t, 'a', true, 'b')
string.buffer_append(t, 'c')
eq(string.buffer_concat(t), 'atruebc')
eq(string.replace('a-b-c', '-', '+'), 'a+b+c')
eq(string.CSFormat('{0}+{1}={2}', 1, 2, 3), '1+2=3')
eq(string.CSFormat('{0}{1}{2}{3}{4}', 'a', 'b', 'c', 'd', 'e'), 'abcde')
eq(string.CSFormat('x'), 'x')
eq(string.Substring('hello', 1, 3), 'ell')
eq(string.Substring('hello', 2), 'llo')
eq(string.Trim('  x  '), 'x')
eq(string.Trim('--x-', '-'), 'x')
eq(string.Length('h\195\169llo'), 5)
eq(string.ByteArrayToString(string.ToByteArray('h\195\169')), 'h\195\169')
local bytes = string.ByteArrayToTable(string.ToByteArray('AB'))
eq(#bytes .. ':' .. bytes[1] .. ':' .. bytes[2], '2:65:66')
local fmt = 'bBhHiIfdss4x2i2'
local s = string.pack(fmt, -1, 255, -2, 65535, -3, 4000000000, 1.5, 0.1, 'hey', 'ab', 7, -8)
eq(#s, 45)
eq(table.concat({string.unpack(fmt, s)}, ','), table.concat({-1, 255, -2, 65535, -3, 4000000000, 1.5, 0.1, 'hey', 'ab', 7, -8}, ','))
eq(string.unpack('s2', string.pack('s2', 'abc')), 'ab')
local ok, err = pcall(string.unpack, 'i', 'ab')
eq(ok, false)
assert(err:find('overflow'), err)
eq(select(2, pcall(string.unpack, 'x4', 'ab')), err)
ok, err = pcall(string.pack, 'q', 1)
assert(not ok and err:find('bad pack format'), err)
eq(pcall(string.unpack, 'b21', string.rep('x', 21)), false)
return 'ok'"));
	}

	[Fact]
	public void FontStringAndObjects()
	{
		Start();
		// The first child has a UILabel and the second has none. This lets a lookup hit by name
		// and by index, miss by name, miss by range, and miss on a child without a label.
		var root = new GameObject("Root");
		var slider = root.AddComponent<UISlider>();
		var lab = Support.Child(root, "Title").AddComponent<UILabel>();
		Support.Child(root, "Box");
		lab.width = 101;
		var font = new GameObject("Font").AddComponent<UIFont>();
		Support.Global("slider", slider);
		Support.Global("font", font.gameObject);
		// The name and index 0 return the same userdata, so wrapper identity holds in Lua.
		// SetTextHeight(14.9) should land as font size 14, and GetLeftPad should read 50 for the
		// width of 101. A missing argument or a receiver of the wrong type fails with a usage or
		// invalid-arguments message, and assigning an unknown field raises.
		Assert.Equal("ok", Support.Lua(@"
local lab = slider:GetFontString('Title')
assert(rawequal(lab, slider:GetFontString(0)), 'one userdata per object')
assert(slider:GetFontString('Missing') == nil and slider:GetFontString(5) == nil)
assert(slider:GetFontString(1) == nil, 'no label on Box')
lab.text = 'hi'
lab:SetTextHeight(14.9)
lab:SetTextColor({r = 1, g = 0.5, b = 0})
lab:SetBitmapFont(font)
assert(lab:GetLeftPad() == 50)
lab:SetPosition(3, 4)
local x, y, z = lab:GetPosition()
assert(x == 3 and y == 4 and z == 0)
lab:SetVisible(false)
local ok, err = pcall(lab.SetTextHeight, lab)
assert(not ok and err:find('Usage: SetTextHeight'), tostring(err))
ok, err = pcall(lab.SetTextHeight, slider, 3)
assert(not ok and err:find('invalid arguments'), tostring(err))
assert(not pcall(function() lab.nothing = 1 end))
return 'ok'"));
		// These read the real UILabel, so they show that each Lua setter wrote through. The colour
		// table gave no alpha, yet the colour ends with alpha 1.
		Assert.Equal("hi", lab.text);
		Assert.Equal(14, lab.fontSize);
		Assert.Equal(new Color(1, 0.5f, 0, 1), lab.color);
		Assert.Same(font, lab.bitmapFont);
		Assert.Equal(new Vector3(3, 4, 0), lab.transform.localPosition);
		Assert.False(lab.gameObject.activeSelf);
		// Dropping the only Lua reference and collecting twice lets the wrappers be freed. Pushing
		// the slider again must then still give a working label.
		Support.Lua("slider = nil collectgarbage() collectgarbage()");
		Support.Global("slider", slider);
		Assert.Equal("50", Support.Lua("return slider:GetFontString('Title'):GetLeftPad()"));
	}

	[Fact]
	public void FrameMethods()
	{
		Start();
		var cam = new GameObject("Camera");
		cam.AddComponent<Camera>();
		M5UI2DParent.NGUICamera = cam.AddComponent<UICamera>();
		var frame = new GameObject("Backstage.test").AddComponent<LuaCSFrame>();
		Support.Global("f", frame);
		Assert.Equal("ok", Support.Lua(@"
assert(f:GetName() == 'Backstage.test')
assert(f:IsShown())
f:Hide()
assert(not f:IsShown())
f:Show()
assert(f:IsShown())
f:SetFrameStrata('HIGH')
assert(f:GetFrameStrata() == 'HIGH')
f:SetFrameLevel(7)
assert(f:GetFrameLevel() == 7)
assert(not pcall(f.SetFrameLevel, f))
return 'ok'"));
		// 'HIGH' set from Lua reads back on the C# side as 400, and the frame's z stays 0.
		Assert.Equal(0f, frame.transform.localPosition.z);
		Assert.Equal(400, frame.GetFrameStrata());
	}

	/// <summary>
	/// OnLoad stores the frame's name and game object in globals and registers PING and PONG.
	/// OnEvent appends 'event:a,b;' to log, writing 'go' when a is the frame's own game object. It
	/// unregisters PING on the first delivery, and OnDestroy adds a closing entry.
	/// </summary>
	const string Addon = @"local M = {}
function M.OnLoad(self)
	log = 'load:' .. self.Component:GetName() .. ';'
	loadedGo = self.gameObject
	self.u_title.text = 'loaded'
	assert(self.u_box ~= nil and self.skipped == nil)
	self.Component:RegisterEvent('PING')
	self.Component:RegisterEvent('PONG')
end
function M.OnEvent(self, e, a, b)
	if e == 'BAD' then error('bad event') end
	log = log .. e .. ':' .. (rawequal(a, loadedGo) and 'go' or tostring(a)) .. ',' .. tostring(b) .. ';'
	if e == 'PING' then self.Component:UnregisterEvent('PING') end
end
function M.OnDestroy(self)
	log = log .. 'destroy;'
end
return M";

	[Fact]
	public void LuaCSFrameWithAddon()
	{
		Start();
		// Three modules come from asset text: a valid one, one with a syntax error, and one
		// returning a number instead of a table. The prefab binds u_title to the Title label and
		// u_box to Box. It also lists a third entry, skipped, which the addon asserts stays nil.
		Support.AssetsWith("lua/taddon.lua", Addon, "lua/broken.lua", "return {", "lua/notable.lua", "return 1",
			"addons/t/TFrame.prefab.json", @"{""name"":""TFrame"",""components"":[{""type"":""LuaCSFrame"",""m_addon"":""taddon"",""m_vars"":[
				{""script"":""FontString"",""m_name"":""u_title"",""m_object"":""Title""},{""script"":""GameObject"",""m_name"":""u_box"",""m_object"":""Box""},
				{""script"":""FontString"",""m_name"":""skipped"",""m_object"":""Title""}]}],
				""children"":[{""name"":""Title"",""components"":[{""type"":""UILabel""}]},{""name"":""Box""}]}");
		IntPtr L = LuaToAddonMgr.m_L;
		M5UI2DParent.ParentCanvas = new GameObject("Canvas");
		var prefab = Resources.Load<GameObject>("addons/t/TFrame");
		// A second request for the same name must return the same frame, placed under
		// ParentCanvas, with OnLoad having set the title text.
		LuaCSFrame frame = M5UI2DParent.GetOrCreateFrame("Backstage.t", prefab);
		Assert.Same(frame, M5UI2DParent.GetOrCreateFrame("Backstage.t", prefab));
		Assert.Same(M5UI2DParent.ParentCanvas.transform, frame.transform.parent);
		Assert.Equal("loaded", frame.transform.Find("Title").GetComponent<UILabel>().text);
		Support.Global("expected", frame.gameObject);
		Assert.Equal("true", Support.Lua("return tostring(rawequal(loadedGo, expected))"));

		// Traced into the log: the first PING writes '5,x' and unregisters PING, so the second
		// PING adds nothing. BAD adds nothing and does not stop later events. PONG with the object
		// array passes the frame's game object as a and nil as b.
		M5UI2DParent.CallOnEvent("PING", 5, "x");
		M5UI2DParent.CallOnEvent("PING", 6, "y");
		M5UI2DParent.CallOnEvent("BAD");
		M5UI2DParent.CallOnEvent("PONG", new object[] { frame.gameObject });
		// Destroy takes effect at the end of the frame, so one frame is stepped before the destroy
		// entry appears. The later PONG then leaves no entry.
		UnityEngine.Object.Destroy(frame.gameObject);
		Support.Frames(1);
		M5UI2DParent.CallOnEvent("PONG", 1);
		Assert.Equal("load:Backstage.t;PING:5,x;PONG:go,nil;destroy;", Support.Lua("return log"));

		// GetModule gives null for a missing, a broken and a non-table module, and the same object
		// for repeated loads of the valid one. The stack must still be empty afterwards.
		Assert.Null(LuaToAddonMgr.GetModule(L, "missing"));
		Assert.Null(LuaToAddonMgr.GetModule(L, "broken"));
		Assert.Null(LuaToAddonMgr.GetModule(L, "notable"));
		Assert.Same(LuaToAddonMgr.GetModule(L, "taddon"), LuaToAddonMgr.GetModule(L, "taddon"));
		Assert.Equal(0, LuaDLL.lua_gettop(L));
	}

	// a button of the glue frame whose onClick list points at its ButtonCallLua, clicked through UICamera
	[Fact]
	public void ButtonCallLuaCallsItsFunctionOnEachClick()
	{
		GameObject ok = StartTests.Glue(new string[0], @"{""name"":""ok"",""components"":[{""type"":""ButtonCallLua""},
			{""type"":""UIButton"",""onClick"":[{""mTarget"":""ok"",""mMethodName"":""onClick""}]},{""type"":""BoxCollider""}]}").transform.Find("ok").gameObject;
		Support.Lua("function OnOk() clicked = (clicked or 0) + 1 end function Boom() error('boom') end");
		ButtonCallLua button = ok.GetComponent<ButtonCallLua>();
		// A click goes through UICamera as press, release, then click. A fresh touch and the
		// hovered object are set first, because the handlers read them.
		Action click = () =>
		{
			UICamera.currentTouch = new UICamera.MouseOrTouch();
			UICamera.hoveredObject = ok;
			UICamera.Notify(ok, "OnPress", true);
			UICamera.Notify(ok, "OnPress", false);
			UICamera.Notify(ok, "OnClick", null);
		};
		button.luaFunction = "OnOk";
		click();
		click();
		Assert.Equal("2", Support.Lua("return clicked"));
		// A Lua error or an unknown function name must not escape the click. The text that
		// Captured collects while the click runs must carry the message, and the stack must have
		// no leftovers.
		button.luaFunction = "Boom";
		Assert.Contains("boom", StartTests.Captured(click));
		button.luaFunction = "Missing";
		Assert.Contains("no lua function [Missing]", StartTests.Captured(click));
		Assert.Equal(0, LuaDLL.lua_gettop(LuaToAddonMgr.m_L));
	}
}
