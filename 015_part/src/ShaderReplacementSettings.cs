/*
 * Holds fallback shaders and shader replacement lists, and hands out one shared copy, created on
 * first access from the resource asset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "ShaderReplacementSettings", menuName = "TaleSpire/ShaderReplacementSettings")]
public class ShaderReplacementSettings : ScriptableObject
{
    [FormerlySerializedAs("FallbackShaderForPlaceables")]
    public Shader FallbackIndirectShader;
    [FormerlySerializedAs("FallbackShaderForOther")]
    public Shader FallbackStandardShader;
    public List<string> ShaderNames = new List<string>();
    [FormerlySerializedAs("ReplacementShaders")]
    public List<Shader> ReplacementIndirectShaders = new List<Shader>();
    public List<Shader> ReplacementStandardShaders = new List<Shader>();

    const string _replacementSettingsFile = "ShaderReplacementSettings";
    private static ShaderReplacementSettings _replacementSettings;
    public static ShaderReplacementSettings ReplacementSettings
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed instance as null, so a
            // destroyed copy is reloaded.
            if (_replacementSettings == null)
            {
                // Instantiate clones the loaded asset so runtime edits leave the asset untouched;
                // a missing resource makes Instantiate throw.
                _replacementSettings = Instantiate((ShaderReplacementSettings)Resources.Load(_replacementSettingsFile, typeof(ShaderReplacementSettings)));
            }
            return _replacementSettings;
        }
    }
}
