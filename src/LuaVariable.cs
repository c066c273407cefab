/*
 * Copies serialized component references into a component's Lua self table. Each LuaVariable names
 * a field, a target GameObject and the kind of NGUI component to fetch from it. ToLuaVarible walks
 * the array, skips entries without the u_ prefix, and for each one reads the self table from the
 * registry, sets the field and pops the table again.
 */
using System;
using UnityEngine;
using LuaInterface;
using NGUI.ToLua;

[Serializable]
public class LuaVariable
{
    /// <summary>
    /// Chooses which component of m_object is pushed: the GameObject case pushes m_object itself,
    /// and any unlisted value stores nil.
    /// </summary>
    public NGUIScriptObject script;
    public string m_addon;
    public string m_name;
    public GameObject m_object;
}

public static class LuaVariableExtensions
{
    private static bool CheckStartsWith(string n, string u)
    {
        return n.StartsWith(u);
    }

    /// <summary>
    /// Expects a non-null array and a valid registry reference in ref_self; entries with an empty
    /// name are skipped.
    /// </summary>
    public static void ToLuaVarible(ref LuaVariable[] ref_vars, int ref_self)
    {
        IntPtr L = LuaToAddonMgr.m_L;

        int num = ref_vars.Length;
        for (int i = 0; i < num; i++)
        {
            LuaVariable new_var = ref_vars[i];
            if (string.IsNullOrEmpty(new_var.m_name))
                continue;

            // For example, an entry named "u_okBtn" of kind Button sets self.u_okBtn to the
            // UIButton on m_object, while "okBtn" is ignored.
            if (!CheckStartsWith(new_var.m_name, "u_"))
                continue;

            // The self table is pushed again on every pass so that lua_setfield can address it at
            // -2.
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, ref_self);

            switch (new_var.script)
            {
                case NGUIScriptObject.Button:
                    {
                        UIButton btn = GCOptimize.X_GetComponent<UIButton>(new_var.m_object);
                        LuaToAddonMgr.PushObject(btn);
                    }
                    break;
                case NGUIScriptObject.FontString:
                    {
                        UILabel lab = GCOptimize.X_GetComponent<UILabel>(new_var.m_object);
                        LuaToAddonMgr.PushObject(lab);
                    }
                    break;
                case NGUIScriptObject.Slider:
                    {
                        UISlider bar = GCOptimize.X_GetComponent<UISlider>(new_var.m_object);
                        LuaToAddonMgr.PushObject(bar);
                    }
                    break;
                case NGUIScriptObject.InputField:
                    {
                        UIInput input = GCOptimize.X_GetComponent<UIInput>(new_var.m_object);
                        LuaToAddonMgr.PushObject(input);
                    }
                    break;
                case NGUIScriptObject.CheckButton:
                    {
                        UIToggle toggle = GCOptimize.X_GetComponent<UIToggle>(new_var.m_object);
                        LuaToAddonMgr.PushObject(toggle);
                    }
                    break;
                case NGUIScriptObject.NGUITexture:
                    {
                        NGUILazyTexture tex = GCOptimize.X_GetComponent<NGUILazyTexture>(new_var.m_object);
                        LuaToAddonMgr.PushObject(tex);
                    }
                    break;
                case NGUIScriptObject.GameObject:
                    LuaToAddonMgr.PushObject(new_var.m_object);
                    break;
                default:
                    LuaDLL.lua_pushnil(L);
                    break;
            }

            // Sets self[m_name] to the pushed value and pops that value.
            LuaDLL.lua_setfield(L, -2, new_var.m_name);

            // Pops the self table, so each pass leaves the stack as it found it.
            LuaDLL.lua_pop(L, 1);
        }
    }
};
