/*
 * Defines a full-screen overlay effect that runs before the post-processing stack. The settings
 * class holds a blend amount and a grid texture. The renderer loads the GMOverlay shader by name,
 * passes both values to it, and copies the source to the destination through shader pass 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(GMOverlayEffectRenderer), PostProcessEvent.BeforeStack, "TaleSpire/GMOverlay", true)]
public sealed class GMOverlayEffect : PostProcessEffectSettings
{
    [Range(0f, 1f), Tooltip("GMOverlay Effect intensity")]
    public FloatParameter blend = new FloatParameter { value = 0.5f };

    public TextureParameter grid = new TextureParameter();
    
    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        // A blend of exactly 0 reports the effect as disabled, so the stack never calls the
        // renderer and no extra blit happens.
        return enabled.value && blend > 0f;
    }
}

public sealed class GMOverlayEffectRenderer : PostProcessEffectRenderer<GMOverlayEffect>
{
    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(Shader.Find("TaleSpire/GMOverlay"));
        sheet.properties.SetFloat("_Blend", settings.blend);
        sheet.properties.SetTexture("_grid", settings.grid);
        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }
}
