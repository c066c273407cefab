using System;
using UnityEngine;
using LuaInterface;
using GameMod;

namespace NGUI.ToLua
{
	/// <summary>
	/// Handlers on the object of argument 1 (a GameObject or a component), shared by the bindings.
	/// </summary>
	public static class LuaToGameObject
	{
		/// <summary>
		/// SetPosition(x, y [, z]): the local position; z stays when omitted.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GO_SetPosition(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 3, "Usage: SetPosition(x, y [, z])");
			Transform t = Trans(L);
			Vector3 p = t.localPosition;
			float z = LuaRgsHelper.IsArg(4) ? LuaRgsHelper.Get<float>(4) : p.z;
			t.localPosition = new Vector3(LuaRgsHelper.Get<float>(2), LuaRgsHelper.Get<float>(3), z);
			return 0;
		}

		/// <summary>
		/// GetPosition(): x, y, z of the local position.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GO_GetPosition(IntPtr L)
		{
			Vector3 p = Trans(L).localPosition;
			LuaRgsHelper.Put(p.x);
			LuaRgsHelper.Put(p.y);
			LuaRgsHelper.Put(p.z);
			return 3;
		}

		static Transform Trans(IntPtr L)
		{
			GameObject go = LuaRgsHelper.GetGameObject(1);
			if (go == null)
				LuaDLL.luaL_error(L, "invalid arguments: an object expected");
			return go.transform;
		}

		// property GO_index: the GameIndexComponent's gameId (nil without one)
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int get_GO_gameId(IntPtr L)
		{
			GameIndexComponent gi = LuaRgsHelper.GetComponent<GameIndexComponent>(1);
			if (gi == null)
				LuaRgsHelper.PutNil();
			else
				LuaRgsHelper.Put(gi.gameId);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int set_GO_gameId(IntPtr L)
		{
			GameObject go = LuaRgsHelper.GetGameObject(1);
			GameIndexComponent gi = GCOptimize.X_GetComponent<GameIndexComponent>(go);
			if (gi == null)
				gi = go.AddComponent<GameIndexComponent>();
			gi.gameId = LuaRgsHelper.Get<int>(3);
			return 0;
		}

		/// <summary>
		/// TweenNGUIFlowLight(): adds the flow light effect, or plays it once more.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GO_TweenNGUIFlowLight(IntPtr L)
		{
			GameObject go = Trans(L).gameObject;
			NGUIFlowTexture fx = GCOptimize.X_GetComponent<NGUIFlowTexture>(go);
			if (fx == null)
				go.AddComponent<NGUIFlowTexture>();
			else
				fx.PlayOnceAgain();
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int GO_TweenNGUIFlowCircle(IntPtr L)
		{
			GameObject go = Trans(L).gameObject;
			NGUIFlowCircle fx = GCOptimize.X_GetComponent<NGUIFlowCircle>(go);
			if (fx == null)
				go.AddComponent<NGUIFlowCircle>();
			else
				fx.PlayOnceAgain();
			return 0;
		}
	}
}
