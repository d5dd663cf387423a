/*
 * Renders cameras into an off-screen texture and runs that image through a list of effects. Update
 * keeps one RenderTexture, with a 16-bit depth buffer, at screen size and points every camera in
 * Cameras at it. OnPostRender then passes that texture through each enabled effect's Blit in list
 * order and exposes the last result as TargetTexture. OnDisable points the cameras back at the
 * screen and destroys the texture; the next Update builds a new one.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities;

/// <summary>
/// Component for chaining postprocesses (=image effects). It uses the <see cref="ImageEffectBase"/> components
/// attached to this gameobject to process the image: Image is rendered from camera into a RenderTexture,
/// then every effect is executed in order.
/// </summary>
public class ImageEffectChain : MonoBehaviour
{
    /*==========================================================================================================
    Attributes
    ==========================================================================================================*/

    public List<Camera> Cameras;
    public List<ImageEffectBase> PostFx;

    /// <summary>
    /// Owned by this component: created only in Update and destroyed in OnDisable and OnDestroy.
    /// </summary>
    private RenderTexture _outputTexture = null;
    private RenderTexture _targetTexture;
    /*==========================================================================================================
    Properties
    ==========================================================================================================*/

    public RenderTexture TargetTexture { get { return _targetTexture; } private set { _targetTexture = value; } }

    /*==========================================================================================================
    MonoBehaviour
    ==========================================================================================================*/

    public void Start()
    {
        if (!SystemInfo.supportsRenderTextures)
        {
            AppGlobals.TraceWarningMessage("System does not support RenderTextures.", this);
            this.enabled = false;
            return;
        }
    }

    public void OnDisable()
    {
        // Cameras are detached first so that none is left rendering into the texture destroyed on
        // the next line.
        SetTargetTexture(null);
        DestroyImmediate(_outputTexture);
    }

    public void OnDestroy()
    {
        DestroyImmediate(_outputTexture);
    }

    void SetTargetTexture(RenderTexture targetTexture)
    {
        foreach (var cam in Cameras)
        {
            cam.targetTexture = targetTexture;
        }
    }

    /// <summary>
    /// Check if screen resolution has changed, update Rendertextures accordingly
    /// </summary>
    public void Update()
    {
        // For example, a resize from 1920x1080 to 1280x720 fails the width check and rebuilds the
        // texture. After OnDisable the destroyed texture compares equal to null, so the texture is
        // also rebuilt on re-enable.
        if (_outputTexture == null || _outputTexture.width != Screen.width || _outputTexture.height != Screen.height)
        {
            DestroyImmediate(_outputTexture);
            _outputTexture = new RenderTexture(Screen.width, Screen.height, 16);
            _outputTexture.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;
            SetTargetTexture(_outputTexture);
        }
    }

    public void OnPostRender()
    {
        var src = _outputTexture;
        // Null until the first Update has run, so no effects run before then.
        if(src == null) return;

        foreach (var postFx in PostFx)
        {
            if (!postFx.enabled)
                continue;
            // Each effect's output becomes the next effect's input, so the order of PostFx sets
            // the order of processing.
            src = postFx.Blit(src);

            // Logging does not stop the loop, so a null result is passed on to the next effect.
            if (src == null)
                AppGlobals.LogError("Postprocessing effect returned null RenderTexture", null);
        }
        // If no effect is enabled, this is the camera texture itself.
        TargetTexture = src;
    }
}
