using UnityEngine;

/// <summary>
/// One image effect of an <see cref="ImageEffectChain"/>: it processes the image it is given into
/// its own render texture (named after its object), made again when the image size changes.
/// </summary>
public class ImageEffectBase : MonoBehaviour
{
    private RenderTexture _output;

    public RenderTexture Blit(RenderTexture src)
    {
        if (_output == null || _output.width != src.width || _output.height != src.height)
        {
            DestroyImmediate(_output);
            _output = new RenderTexture(src.width, src.height, 0);
            _output.name = name;
        }
        Graphics.Blit(src, _output);
        return _output;
    }
}
