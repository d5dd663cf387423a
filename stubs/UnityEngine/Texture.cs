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

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        private Color[] pixels;

        /// <summary>The pixels, row by row from the bottom; white where nothing was set.</summary>
        public Color[] GetPixels()
        {
            if (this.pixels == null)
            {
                this.pixels = new Color[this.width * this.height];
                for (int i = 0; i < this.pixels.Length; i++)
                    this.pixels[i] = Color.white;
            }
            return (Color[])this.pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != this.width * this.height)
                throw new System.ArgumentException("SetPixels: " + colors.Length + " pixels for a " + this.width + "x" + this.height + " texture");
            this.pixels = (Color[])colors.Clone();
        }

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
                pixels = GetPixels();
            if (x >= 0 && y >= 0 && x < width && y < height)
                pixels[y * width + x] = color;
        }

        public Color32[] GetPixels32()
        {
            return System.Array.ConvertAll(this.GetPixels(), c => (Color32)c);
        }

        public void SetPixels32(Color32[] colors)
        {
            this.SetPixels(System.Array.ConvertAll(colors, c => (Color)c));
        }

        /// <summary>Uploading does nothing here: the pixels stay readable.</summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>A new size; the pixels are undefined afterwards (here: white).</summary>
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            this.pixels = null;
            return true;
        }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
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
