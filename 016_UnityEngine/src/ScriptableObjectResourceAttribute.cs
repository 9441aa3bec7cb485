using System;

/// <summary>
/// Attribute that needs added to every Singleton so the singleton knows what resource to use.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ScriptableObjectResourceAttribute : Attribute
{
    /// <summary>
    /// Path given to Resources.Load, relative to a Resources folder.
    /// </summary>
    public string resourcePath = "";

    public ScriptableObjectResourceAttribute(string resourcePath)
    {
        this.resourcePath = resourcePath;
    }
}
