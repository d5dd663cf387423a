using UnityEngine;
using Utilities;

/// <summary>
/// Component for rendering the final blit (set in <see cref="ImageEffectChain"/>) to the standard framebuffer. 
/// This is needed to allow the use of the HTC Vive Compational CBR which has to be applied to the final framebeffer.
/// If it is missing, CBR will not work. Please attach this component to a camera to get your game running with CBR.
/// </summary> 
public class FinalBlitToScreen : MonoBehaviour
{
    /*==========================================================================================================
    Attributes
    ==========================================================================================================*/

    public ImageEffectChain ImageEffectChain;

    /*==========================================================================================================
    MonoBehaviour
    ==========================================================================================================*/
    public void Start()
    {
        // Disabling the component here also stops OnPreRender from running.
        if (!SystemInfo.supportsRenderTextures)
        {
            AppGlobals.TraceWarningMessage("System does not support RenderTextures.", this);
            this.enabled = false;
            return;
        }
    }

    /// <summary>	
    /// Executes the pre render action. 
    /// It does nothing but pushing a final blit to the standard framebuffer. 
    /// Note that it has to be the really last action in prerender as otherwhise CBR won't work.
    /// </summary> 
    public void OnPreRender()
    {
        // Nothing is blitted until the chain has produced a texture in OnPostRender, so the first
        // frame shows no final blit.
        if (ImageEffectChain == null || !ImageEffectChain.enabled || ImageEffectChain.TargetTexture == null)
        {
            return;
        }

        // A null destination makes Blit write to the screen framebuffer.
        var dst = (RenderTexture)null;
        Graphics.Blit(ImageEffectChain.TargetTexture, dst);
        // The contents are only discarded after the copy, which lets the GPU skip preserving that
        // texture.
        ImageEffectChain.TargetTexture.DiscardContents();
    }
}
