// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>An image; the stand-in keeps only its size and name (there is no art).</summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.format = TextureFormat.RGBA32;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        private Color[] pixels;

        /// <summary>The pixel at (x, y), clamped to the texture; white where nothing was set.</summary>
        public Color GetPixel(int x, int y)
        {
            if (pixels == null)
                return Color.white;
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (pixels == null)
            {
                pixels = new Color[width * height];
                for (int i = 0; i < pixels.Length; i++)
                    pixels[i] = Color.white;
            }
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }
}
