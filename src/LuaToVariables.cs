/*
 * Binds a GameObject to a named Lua module and keeps a Lua table that stands for this component.
 * Init looks the module up once and, on success, ToLua builds that table, stores it in the Lua
 * registry and fills it with the u_ variables from m_vars. CallOnLoadFunction and CallOnEvent pass
 * the stored reference to module functions, and OnDestroy runs the destroy function before
 * releasing it.
 */
using System;
using UnityEngine;
using LuaInterface;
using NGUI.ToLua;

public class LuaToVariables : MonoBehaviour
{
    /// <summary>
    /// lua模块绑定
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public string m_addon;

    /// <summary>
    /// lua引用的对象
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public LuaVariable[] m_vars;

    /// <summary>
    /// Lua模块
    /// </summary>
    [NonSerialized]
    public LuaToAddonMgr.AddonStruct mLuaModule;

    /// <summary>
    /// Guards Init so the self table is built at most once per component.
    /// </summary>
    [NonSerialized]
    private bool m_IsInit = false;
    /// <summary>
    /// 自己的引用
    /// </summary>
    [NonSerialized]
    public int m_ref_self = -2;

    /// <summary>
    /// The new table receives the GameObject and this component under the keys held at registry
    /// slots m_ref_gameObject and m_ref_Component.
    /// </summary>
    private void ToLua()
    {
        IntPtr L = LuaToAddonMgr.m_L;

        using (LuaToAddonMgr.Guard guard = new LuaToAddonMgr.Guard(0))
        {
            LuaDLL.lua_newtable(L);

            // With table, key and value on the stack, rawset at -3 stores the pair and pops both,
            // leaving the table on top for the next pair.
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, LuaToAddonMgr.m_ref_gameObject);
            LuaToAddonMgr.PushObject(gameObject);
            LuaDLL.lua_rawset(L, -3);

            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, LuaToAddonMgr.m_ref_Component);
            LuaToAddonMgr.PushObject(this);
            LuaDLL.lua_rawset(L, -3);

            // luaL_ref pops the table, and its non-negative result replaces the -2 that OnDestroy
            // treats as no reference.
            m_ref_self = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

            // Must follow luaL_ref, because the variables are written into the table read back by
            // m_ref_self.
            LuaVariableExtensions.ToLuaVarible(ref m_vars, m_ref_self);
        }
    }

    public void Init()
    {
        if (string.IsNullOrEmpty(m_addon))
            return;
        if (m_IsInit)
            return;

        // Set before the lookup, so after a failed lookup later calls return early and m_ref_self
        // stays -2.
        m_IsInit = true;
        IntPtr L = LuaToAddonMgr.m_L;

        mLuaModule = LuaToAddonMgr.GetModule(L, m_addon);

        if (mLuaModule == null)
        {
            FWDebugUtil.LogError("failed init module [{0}] by [{1}]", m_addon, name);
            return;
        }

        ToLua();
    }

    public void CallOnLoadFunction()
    {
        LuaToAddonMgr.CallModuleFunction(mLuaModule, m_ref_self, LuaToAddonMgr.m_ref_OnLoad);
    }

    public void CallOnEvent(string eventName, params System.Object[] args)
    {
        using (LuaToAddonMgr.Guard guard = new LuaToAddonMgr.Guard(0))
        {
            IntPtr L = LuaToAddonMgr.m_L;

            int func_OnEvent = LuaToAddonMgr.m_ref_OnEvent;
            if (!LuaToAddonMgr.CallCheck(mLuaModule, func_OnEvent))
                return;
            {
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);

                //引用+function
                LuaRgsHelper.Put<string>(eventName);

                //引用+function+eventame
                int iargs = LuaToAddonMgr.ReadyCall(args);
                // The count iargs + 2 covers the self table and the event name pushed ahead of the
                // ReadyCall arguments; no results are kept.
                LuaToAddonMgr.CallFunction(iargs + 2, 0);
            }
        }
    }

    private void OnDestroy()
    {
        if (string.IsNullOrEmpty(m_addon))
            return;
        if (mLuaModule == null)
        {
            FWDebugUtil.LogError("Failed OnDestroy module [{0}] by [{1}]", m_addon, name);
            return;
        }

        // Runs while the registry reference is still held, so Lua can still reach the self table.
        LuaToAddonMgr.CallModuleFunction(mLuaModule, m_ref_self, LuaToAddonMgr.m_ref_OnDestroy);

        if (this is LuaCSFrame)
            LuaToNGUI.Unref(LuaToAddonMgr.m_L, gameObject.name);

        // Resetting to -2 stops a repeated call from releasing the same slot twice.
        if (0 <= m_ref_self)
        {
            LuaDLL.luaL_unref(LuaToAddonMgr.m_L, LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);
            m_ref_self = -2;
        }
    }
};
