/*
 * Registers Lua classes for NGUI image widgets and supplies the C# callbacks behind their methods.
 * Each Register opens a class scope for a component type, lists its Lua method names with
 * callbacks, and reuses shared callbacks from other binding classes for visibility, position and
 * sizing. The callbacks follow the Lua C function convention: they read arguments from stack index
 * 1 upward, with index 1 as the component, and return how many results they pushed. Sprites are
 * changed by sprite name, lazy textures by file URI and shader, and HTTP textures by URI.
 */
using System;
using LuaInterface;
using UnityEngine;
using NGUI.ToLua;

namespace NGUI.ToLua
{
	public class LuaToTexture
	{
		/// <summary>
		/// Lua class name under which UISprite methods are exposed.
		/// </summary>
		public const string TypeOfTextureGraphic = "TextureGraphic";
			
		public LuaToTexture()
		{
		}

		public static void Register(IntPtr L)
		{
			// Methods and the GO_index property are attached while the scope object is alive;
			// disposing it at the end of the using block closes the class.
			using (LuaRgsHelper.RgsObject scope = LuaRgsHelper.RgsClass<UISprite, Component>(TypeOfTextureGraphic))
			{
				LuaRgsHelper.ClassType<UISprite>();
				LuaRgsHelper.FunctionX("SetTexture", LuaToTexture.SetTexture);
				LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
				LuaRgsHelper.FunctionX("SetPosition", LuaToGameObject.GO_SetPosition);
				LuaRgsHelper.FunctionX("GetPosition", LuaToGameObject.GO_GetPosition);
				LuaRgsHelper.FunctionX("SetDrawFlip", LuaToTexture.SetDrawFlip);
				LuaRgsHelper.FunctionX("SetBaseOnWidth", LuaToScriptObject.SetBaseOnWidth);
				LuaRgsHelper.FunctionX("NGUIPlayAnimation", LuaToTexture.NGUIPlayAnimation);
				LuaRgsHelper.FunctionX("SetBaseOnHeight", LuaToScriptObject.SetBaseOnHeight);
				LuaRgsHelper.FunctionX("Enable", LuaToInteractable.Enable);
				LuaRgsHelper.FunctionX("Disable", LuaToInteractable.Disable);
				LuaRgsHelper.PropertyX("GO_index", LuaToGameObject.get_GO_gameId, LuaToGameObject.set_GO_gameId);
			}
		}

		/// <summary>
		/// The attribute lets AOT-compiled builds hand this static method to native Lua as a
		/// callback.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetTexture(IntPtr L)
		{
			if (LuaRgsHelper.CheckTypes(1, new Type[]
			{
				typeof(UISprite)
			}))
			{
				UISprite component = LuaRgsHelper.Get<UISprite>(1);
				string spriteName = LuaRgsHelper.Get<string>(2);
				component.spriteName = spriteName;
				// A true third argument releases any aspect-ratio lock before resizing the widget
				// to its native pixel size; false or missing keeps the current size.
				bool makePixelPerfect = LuaRgsHelper.Get<bool>(3);
				if (makePixelPerfect)
				{
					component.keepAspectRatio = UISprite.AspectRatioSource.Free;
					component.MakePixelPerfect();
				}
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method TextureGraphic:SetTexture");
			}
			return 0;
		}
		
		/// <summary>
		/// Returns a UISprite found relative to the game object in argument 1: a string argument is
		/// a child path for Transform.Find, a number is a child index, and any other type uses the
		/// object itself. For example, with three children, index 0 gives the first child's sprite,
		/// index 5 gives nil, and 1.7 is truncated to 1. A missing path child also gives nil, and
		/// one result is pushed on every path.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GetTexture(IntPtr L)
		{
			GameObject gameObject = LuaRgsHelper.GetGameObject(1);
			// Forcing the type to nil when the object is missing skips both lookups, so neither
			// dereferences a null object before the null check below.
			LuaTypes argType = gameObject == null ? LuaTypes.LUA_TNIL : LuaDLL.lua_type(L, 2);
			if (argType != LuaTypes.LUA_TSTRING)
			{
				if (argType == LuaTypes.LUA_TNUMBER)
				{
					int index = (int)LuaDLL.lua_tonumber(L, 2);
					Transform transform = gameObject.transform;
					// An index past the last child or below 0 returns nil rather than reaching GetChild.
					if (index >= transform.childCount || index < 0)
					{
						LuaRgsHelper.PutNil();
						return 1;
					}
					transform = transform.GetChild(index);
					gameObject = transform.gameObject;
				}
			}
			else
			{
				string path = LuaDLL.lua_tostring(L, 2);
				Transform child = gameObject.transform.Find(path);
				if (child == null)
				{
					LuaRgsHelper.PutNil();
					return 1;
				}
				gameObject = child.gameObject;
			}
			if (gameObject == null)
			{
				LuaDLL.luaL_error(L, "Cann't find texture arguments: GameObject:GetTexture");
				LuaRgsHelper.PutNil();
			}
			else
			{
				UISprite sprite = GCOptimize.X_GetComponent<UISprite>(gameObject);
				LuaRgsHelper.Put<UISprite>(sprite);
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetDrawFlip(IntPtr L)
		{
			// A missing component returns without error and pushes nothing.
			UIBasicSprite sprite = LuaRgsHelper.GetComponent<UIBasicSprite>(1);
			if (sprite == null)
			{
				return 0;
			}
			// Clamping keeps the cast within the four values 0 to 3, so 7 becomes 3 and -1 becomes
			// 0.
			int flipEnum = Mathf.Clamp(LuaRgsHelper.Get<int>(2), 0, 3);
			sprite.flip = (UISprite.Flip)flipEnum;
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int NGUIPlayAnimation(IntPtr L)
		{
			UISpriteAnimation anim = LuaRgsHelper.GetComponent<UISpriteAnimation>(1);
			if (anim == null)
			{
				return 0;
			}
			// The sprite list is rebuilt first so that the reset starts the animation from the
			// refreshed frames.
			anim.RebuildSpriteList();
			anim.ResetToBeginning();
			return 0;
		}

	}

	public class LuaToNGUILazyTexture
	{
		public const string TypeOfLazyTexture = "NGUILazyTexture";
			
		public LuaToNGUILazyTexture()
		{
		}

		/// <summary>
		/// Exposes NGUILazyTexture with texture, color, grayscale and padding methods along with
		/// the shared display helpers.
		/// </summary>
		public static void Register(IntPtr L)
		{
			using (LuaRgsHelper.RgsObject scope = LuaRgsHelper.RgsClass<NGUILazyTexture, Component>(TypeOfLazyTexture))
			{
				LuaRgsHelper.ClassType<NGUILazyTexture>();
				LuaRgsHelper.FunctionX("SetTexture", LuaToNGUILazyTexture.SetTexture);
				LuaRgsHelper.FunctionX("SetTextureColor", LuaToNGUILazyTexture.SetTextureColor);
				LuaRgsHelper.FunctionX("SetFlowLight", LuaToGameObject.GO_TweenNGUIFlowLight);
				LuaRgsHelper.FunctionX("SetFlowCircle", LuaToGameObject.GO_TweenNGUIFlowCircle);
				LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
				LuaRgsHelper.FunctionX("SetPosition", LuaToGameObject.GO_SetPosition);
				LuaRgsHelper.FunctionX("GetPosition", LuaToGameObject.GO_GetPosition);
				LuaRgsHelper.FunctionX("SetDrawFlip", LuaToTexture.SetDrawFlip);
				LuaRgsHelper.FunctionX("SetDrawDepth", LuaToScriptObject.SetNGUIDrawDepth);
				LuaRgsHelper.FunctionX("SetDrawAlpha", LuaToScriptObject.SetDrawAlpha);
				LuaRgsHelper.FunctionX("SetBaseOnWidth", LuaToScriptObject.SetBaseOnWidth);
				LuaRgsHelper.FunctionX("SetBaseOnHeight", LuaToScriptObject.SetBaseOnHeight);
				LuaRgsHelper.FunctionX("SetGrayscale", LuaToNGUILazyTexture.TOLUA_SetGrayscale);
				LuaRgsHelper.FunctionX("SetNGUIGrayscale", LuaToNGUILazyTexture.SetNGUIGrayscale);
				LuaRgsHelper.FunctionX("GetLeftPad", LuaToNGUILazyTexture.TOLUA_GetLeftPad);
				LuaRgsHelper.PropertyX("GO_index", LuaToGameObject.get_GO_gameId, LuaToGameObject.set_GO_gameId);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetTextureColor(IntPtr L)
		{
			// Both the component in argument 1 and a Color in argument 2 must pass the check
			// before the color is applied.
			if (LuaScriptMgr.CheckTypes(L, 1, new Type[]
			{
				typeof(NGUILazyTexture),
				typeof(Color)
			}))
			{
				NGUILazyTexture tex = LuaRgsHelper.Get<NGUILazyTexture>(1);
				tex.color = LuaScriptMgr.GetColor(L, 2);
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: NGUILazyTexture:SetTextureColor");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int TOLUA_GetLeftPad(IntPtr L)
		{
			if (LuaScriptMgr.CheckTypes(L, 1, new Type[]
			{
				typeof(NGUILazyTexture)
			}))
			{
				NGUILazyTexture tex = LuaRgsHelper.Get<NGUILazyTexture>(1);
				// Integer division drops the remainder, so a width of 101 returns 50.
				LuaRgsHelper.Put<int>(tex.width / 2);
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: NGUILazyTexture:GetLeftPad");
				LuaRgsHelper.Put<int>(0);
			}
			return 1;
		}

		/// <summary>
		/// Index 0 is the grayscale shader and index 1 the normal one, selected by the grayscale
		/// flag in the callbacks below.
		/// </summary>
		private static string[] STATUS_shader = new string[]
		{
			"Unlit/GrayShader",
			"Unlit/Transparent Colored"
		};

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int TOLUA_SetGrayscale(IntPtr L)
		{
			if (LuaScriptMgr.CheckTypes(L, 1, new Type[]
			{
				typeof(NGUILazyTexture)
			}))
			{
				NGUILazyTexture component = LuaRgsHelper.Get<NGUILazyTexture>(1);
				bool grayscale = LuaRgsHelper.Get<bool>(2);
				// True picks the gray shader; false or a missing flag restores the normal shader.
				string shaderName = (!grayscale) ? STATUS_shader[1] : STATUS_shader[0];
				component.shader = NGUIShaderMgr.Load(shaderName, false);
				// Marking the parents as changed makes the enclosing NGUI panel redraw with the
				// new shader.
				NGUITools.MarkParentAsChanged(component.gameObject);
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: NGUILazyTexture:SetTexture");
			}
			return 0;
		}
		
		/// <summary>
		/// Applies the same shader choice to every NGUILazyTexture that GetComponentsInChildren
		/// returns for the object in argument 1, which includes the object itself but, by Unity's
		/// default, only active children; argument 1 is not type-checked.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int SetNGUIGrayscale(IntPtr L)
		{
			GameObject gameObject = LuaRgsHelper.GetGameObject(1);
			bool grayscale = LuaRgsHelper.Get<bool>(2);
			string shaderName = (!grayscale) ? STATUS_shader[1] : STATUS_shader[0];
			NGUILazyTexture[] textures = gameObject.GetComponentsInChildren<NGUILazyTexture>();
			for (int i = 0; i < textures.Length; i++)
			{
				NGUILazyTexture tex = textures[i];
				tex.shader = NGUIShaderMgr.Load(shaderName, false);
				NGUITools.MarkParentAsChanged(tex.gameObject);
			}
			return 0;
		}
		
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetTexture(IntPtr L)
		{
			if (LuaScriptMgr.CheckTypes(L, 1, new Type[]
			{
				typeof(NGUILazyTexture)
			}))
			{
				NGUILazyTexture component = LuaRgsHelper.Get<NGUILazyTexture>(1);
				// Assigning the URI to fileUri is all that changes the texture source; argument 3
				// then works as in the sprite SetTexture.
				component.fileUri = LuaRgsHelper.Get<string>(2);
				bool makePixelPerfect = LuaRgsHelper.Get<bool>(3);
				if (makePixelPerfect)
				{
					component.keepAspectRatio = UISprite.AspectRatioSource.Free;
					component.MakePixelPerfect();
				}
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: NGUILazyTexture:SetTexture");
			}
			return 0;
		}

	}

	/// <summary>
	/// Exposes NGUIHttpTexture, whose only method of its own sets the image URI; the other methods
	/// are shared display helpers.
	/// </summary>
	public class LuaToHttpTexture
	{
		public const string TypeOfHttpTexture = "NGUIHttpTexture";

		public LuaToHttpTexture()
		{
		}

		public static void Register(IntPtr L)
		{
			using (LuaRgsHelper.RgsObject scope = LuaRgsHelper.RgsClass<NGUIHttpTexture, Component>(TypeOfHttpTexture))
			{
				LuaRgsHelper.ClassType<NGUIHttpTexture>();
				LuaRgsHelper.FunctionX("SetHttpTexture", LuaToHttpTexture.SetHttpTexture);
				LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
				LuaRgsHelper.FunctionX("SetPosition", LuaToGameObject.GO_SetPosition);
				LuaRgsHelper.FunctionX("GetPosition", LuaToGameObject.GO_GetPosition);
				LuaRgsHelper.FunctionX("SetDrawDepth", LuaToScriptObject.SetNGUIDrawDepth);
				LuaRgsHelper.FunctionX("SetDrawAlpha", LuaToScriptObject.SetDrawAlpha);
				LuaRgsHelper.FunctionX("SetBaseOnWidth", LuaToScriptObject.SetBaseOnWidth);
				LuaRgsHelper.FunctionX("SetBaseOnHeight", LuaToScriptObject.SetBaseOnHeight);
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetHttpTexture(IntPtr L)
		{
			if (LuaScriptMgr.CheckTypes(L, 1, new Type[]
			{
				typeof(NGUIHttpTexture)
			}))
			{
				NGUIHttpTexture component = LuaRgsHelper.Get<NGUIHttpTexture>(1);
				// HttpUri takes argument 2 as the image address, followed by the same optional
				// pixel-perfect resize as the other SetTexture callbacks.
				component.HttpUri = LuaRgsHelper.Get<string>(2);
				bool makePixelPerfect = LuaRgsHelper.Get<bool>(3);
				if (makePixelPerfect)
				{
					component.keepAspectRatio = UISprite.AspectRatioSource.Free;
					component.MakePixelPerfect();
				}
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: NGUIHttpTexture:SetHttpTexture");
			}
			return 0;
		}
	}

	public class LuaToGameFunc
	{
		public LuaToGameFunc()
		{
		}
	}
}
