/*
 * Resolves NGUI shaders by name. While playing, known shader names are translated through a fixed
 * table to asset bundle paths and loaded with AssetBundleManager, falling back to Shader.Find with
 * the original name. Outside play mode it uses either a direct bundle load or Shader.Find,
 * depending on fullPath.
 */
using UnityEngine;
using System.Collections.Generic;

public static class NGUIShaderMgr
{
    /// <summary>
    /// Keys are the exact shader names passed to Load, including spaces and parentheses; values are
    /// the bundle asset paths under gl-shader/NGUI. A name missing from the table is found only
    /// through Shader.Find.
    /// </summary>
    public static readonly Dictionary<string, string> mShader2Path = new Dictionary<string, string>()
    {
        {"Hidden/Unlit/GrayShader 1", "gl-shader/NGUI/GrayShader 1"},
        {"Hidden/Unlit/GrayShader 2", "gl-shader/NGUI/GrayShader 2"},
        {"Hidden/Unlit/GrayShader 3", "gl-shader/NGUI/GrayShader 3"},
        {"Unlit/GrayShader", "gl-shader/NGUI/GrayShader"},
        {"Hidden/Unlit/Premultiplied Colored (TextureClip)", "gl-shader/NGUI/Unlit - Premultiplied Colored (TextureClip)"},
        {"Hidden/Unlit/Premultiplied Colored 1", "gl-shader/NGUI/Unlit - Premultiplied Colored 1"},        
        {"Hidden/Unlit/Premultiplied Colored 2", "gl-shader/NGUI/Unlit - Premultiplied Colored 2"},
        {"Hidden/Unlit/Premultiplied Colored 3", "gl-shader/NGUI/Unlit - Premultiplied Colored 3"},
        {"Unlit/Premultiplied Colored", "gl-shader/NGUI/Unlit - Premultiplied Colored"},

        {"Hidden/Unlit/Text (TextureClip)", "gl-shader/NGUI/Unlit - Text (TextureClip)"},
        {"Hidden/Unlit/Text 1", "gl-shader/NGUI/Unlit - Text 1"},
        {"Hidden/Unlit/Text 2", "gl-shader/NGUI/Unlit - Text 2"},
        {"Hidden/Unlit/Text 3", "gl-shader/NGUI/Unlit - Text 3"},
        {"Unlit/Text", "gl-shader/NGUI/Unlit - Text"},

        {"Unlit/Transparent Colored (Packed) (TextureClip)", "gl-shader/NGUI/Unlit - Transparent Colored (Packed) (TextureClip)"},
        {"Hidden/Unlit/Transparent Colored (TextureClip)", "gl-shader/NGUI/Unlit - Transparent Colored (TextureClip)"},
        {"Hidden/Unlit/Transparent Colored 1", "gl-shader/NGUI/Unlit - Transparent Colored 1"},
        {"Hidden/Unlit/Transparent Colored 2", "gl-shader/NGUI/Unlit - Transparent Colored 2"},
        {"Hidden/Unlit/Transparent Colored 3", "gl-shader/NGUI/Unlit - Transparent Colored 3"},
        {"Unlit/Transparent Colored", "gl-shader/NGUI/Unlit - Transparent Colored"},

        {"Hidden/Unlit/Transparent Masked 1", "gl-shader/NGUI/Unlit - Transparent Masked 1"},
        {"Hidden/Unlit/Transparent Masked 2", "gl-shader/NGUI/Unlit - Transparent Masked 2"},
        {"Hidden/Unlit/Transparent Masked 3", "gl-shader/NGUI/Unlit - Transparent Masked 3"},
        {"Unlit/Transparent Masked", "gl-shader/NGUI/Unlit - Transparent Masked"},

        {"Hidden/Unlit/Transparent Packed 1", "gl-shader/NGUI/Unlit - Transparent Packed 1"},
        {"Hidden/Unlit/Transparent Packed 2", "gl-shader/NGUI/Unlit - Transparent Packed 2"},        
        {"Hidden/Unlit/Transparent Packed 3", "gl-shader/NGUI/Unlit - Transparent Packed 3"},
        {"Unlit/Transparent Packed", "gl-shader/NGUI/Unlit - Transparent Packed"},

        {"Unlit/Blend_FlowLight", "gl-shader/NGUI/Blend_FlowLight"},
        {"Unlit/FlowInsideOut", "gl-shader/NGUI/FlowInsideOut"},
        {"Unlit/Blend_InnerGlow", "gl-shader/NGUI/Blend_InnerGlow"},
    };

    public static Shader Load(string name, bool fullPath = false)
    {
        // When the application is not playing the table is skipped: fullPath loads name from the
        // bundle, otherwise Shader.Find is used.
        if (Application.isPlaying == false)
        {
            if (fullPath)
            {
                return Waste.AssetBundleManager.Load<Shader>(name);
            }
            else
            {
                return Shader.Find(name);
            }
        }

        var useBundlePath = fullPath;
        var usedName = name;
        string mappedPath;
        // Only plain shader names are translated; a name that already starts with gl-shader/ or
        // comes with fullPath is used as given. Example: Unlit/Text becomes gl-shader/NGUI/Unlit -
        // Text.
        if (!fullPath && !name.StartsWith("gl-shader/") &&
            mShader2Path.TryGetValue(name, out mappedPath))
        {
            usedName = mappedPath;
            useBundlePath = true;
        }

        if (useBundlePath)
        {
            var shader = Waste.AssetBundleManager.Load<Shader>(usedName);
            // A mapped name that fails to load falls back to Shader.Find with the original name,
            // but a fullPath request returns the bundle result even when it is null.
            if (shader != null || fullPath)
            {
                return shader;
            }
        }

        // Also reached by names that are not in the table, or that start with gl-shader/ without
        // fullPath.
        return Shader.Find(name);
    }
}
