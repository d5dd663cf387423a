/*
 * Samples colors from a bitmap laid over the world-space X/Z footprint of this object's mesh.
 * InitializeBounds takes the texture (from TextureSwitchAndLoad when one is set), reads the grid
 * size from it and scans the MeshFilter's vertices for the X/Z bounding box. Awake runs it only
 * when TextureSwitchAndLoad is null, so in the other case it has to be called once the texture is
 * ready. TryGetFeature maps a world point into that box, can flip either axis, and returns either
 * the nearest pixel or a bilinear blend of four pixels.
 */
using UnityEngine;
using Geometry;
using Splines;
using Utilities;

[ObfuscatorSkipMonoBehaviour]
public class FeatureMap : MonoBehaviour
{
    public Texture2D Bitmap;
    public bool FlipHorizontal = true;
    public bool FlipVertical = true;
    public string Name = "FeatureMap";
    public TextureSwitchAndLoad TextureSwitchAndLoad;


    /// <summary>
    /// Bitmap width in pixels, and GridHeight below holds the height. Both are set by
    /// InitializeBounds and used for scaling and range checks.
    /// </summary>
    protected int GridWidth;

    protected Vector2D CellSize;
    protected int GridHeight;
    protected Vector2D InverseCellSize;
    protected Vector2D Origin;
    /// <summary>
    /// The Y components of MinBounds and MaxBounds hold world Z. The lower edge is inclusive and
    /// the upper edge exclusive in TryGetFeature.
    /// </summary>
    protected Vector2D MinBounds;
    protected Vector2D MaxBounds;
    protected int SampleCount;
    /// <summary>
    /// Box extent. A flat or single-vertex mesh makes it zero, and then no point passes the range
    /// check.
    /// </summary>
    protected double MapWidth;
    protected double MapHeight;
    protected Color DefaultColor = new Color(-1f, -1f, -1f);

    public void Awake()
    {
        if (TextureSwitchAndLoad == null)
        {
            InitializeBounds();
        }
    }

    public bool TryGetFeature(Vector3D point, out Color feature, bool interpolate = false)
    {
        return TryGetFeature(new Vector2D(point.X, point.Z), out feature, interpolate);
    }

    public bool TryGetFeature(Vector2D point, out Color feature, bool interpolate = false)
    {
        // With the racetest flag on and no bitmap, every point reports white without touching the
        // texture.
        if (AppGlobals.IsRuntimeFlagEnabled(CrashFlags.FEATURE_RACETEST) && Bitmap == null)
        {
            feature = Color.white;
            return true;
        }

        feature = default(Color);

        if (point.X < MinBounds.X || point.X >= MaxBounds.X || point.Y < MinBounds.Y || point.Y >= MaxBounds.Y)
        {
            return false;
        }

        // Normalizes into pixel space. Example: MinBounds.X 0, MapWidth 100, GridWidth 50 and
        // point.X 30 give x = 15.
        double x = (point.X - MinBounds.X) / MapWidth * GridWidth;
        double y = (point.Y - MinBounds.Y) / MapHeight * GridHeight;

        // Mirrors around the last pixel index. With a 50-pixel bitmap, 15 becomes |15 - 49| = 34,
        // and 49.5 becomes 0.5.
        if (FlipHorizontal)
        {
            x = f.MathUtil.Abs(x - (Bitmap.width - 1));
        }

        if (FlipVertical)
        {
            y = f.MathUtil.Abs(y - (Bitmap.height - 1));
        }
        int i = (int)x;
        int j = (int)y;
        if (i < 0 || i >= GridWidth || j < 0 || j >= GridHeight)
        {
            AppGlobals.LogError("FeatureMap::GetFeature() bad coords", null);
            return false;
        }

        // The fractions come from the flipped coordinate, so they blend toward the next pixel in
        // bitmap order, not in world order.
        double fractionX = x - i;
        double fractionY = y - j;

        if (interpolate)
        {
            // values[dx, dy] holds the cell and its right, upper and diagonal neighbours. On the
            // last column or row, a missing neighbour reuses an already sampled pixel, which
            // clamps the blend at the edge.
            Color[,] values = new Color[2, 2];
            values[0, 0] = Bitmap.GetPixel(i, j);
            if (i < GridWidth - 1)
            {
                values[1, 0] = Bitmap.GetPixel(i + 1, j);
            }
            else
            {
                values[1, 0] = values[0, 0];
            }

            if (i < GridWidth - 1 && j < GridHeight - 1)
            {
                values[1, 1] = Bitmap.GetPixel(i + 1, j + 1);
            }
            else
            {
                values[1, 1] = j < GridHeight - 1 ? Bitmap.GetPixel(i, j + 1) : values[1, 0];
            }

            if (j < GridHeight - 1)
            {
                values[0, 1] = Bitmap.GetPixel(i, j + 1);
            }
            else
            {
                values[0, 1] = values[0, 0];
            }

            // Blends each channel through Color's index (r, g, b, a), first along x in both rows
            // and then along y. With fractions 0.25 and 0.5, pixels [0,0], [1,0], [0,1] and [1,1]
            // weigh 0.375, 0.125, 0.375 and 0.125.
            for (int k = 0; k < 4; ++k)
            {
                double row0 = (1.0 - fractionX) * values[0, 0][k] + fractionX * values[1, 0][k];
                double row1 = (1.0 - fractionX) * values[0, 1][k] + fractionX * values[1, 1][k];
                feature[k] = (float)((1.0 - fractionY) * row0 + fractionY * row1);
            }
        }
        else
        {
            feature = Bitmap.GetPixel(i, j);
        }

        return true;
    }

    public void InitializeBounds()
    {
        GameObject mapObject = gameObject;

        // A TextureSwitchAndLoad texture replaces any Bitmap already set.
        if (TextureSwitchAndLoad != null)
        {
            Bitmap = TextureSwitchAndLoad.Texture;
        }
        if (Bitmap == null)
        {
            AppGlobals.AssertFail("FeatureMap: Bitmap is missing");
            return;
        }

        GridWidth = Bitmap.width;
        GridHeight = Bitmap.height;

        MeshFilter mapMesh = mapObject.GetComponent<MeshFilter>();

        if (mapMesh == null)
        {
            AppGlobals.AssertFail("FeatureMap: mapObject doesn't contain a MeshFilter");
            return;
        }

        // Seeds the box with the first vertex, so the mesh needs at least one vertex. Vertices go
        // through the transform, which makes the box world-space.
        Vector3D worldSpacePoint = new Vector3D(mapObject.transform.TransformPoint(mapMesh.sharedMesh.vertices[0]));
        MinBounds.X = MaxBounds.X = worldSpacePoint.X;
        MinBounds.Y = MaxBounds.Y = worldSpacePoint.Z;
        for (int i = 1; i < mapMesh.sharedMesh.vertices.Length; ++i)
        {
            worldSpacePoint = new Vector3D(mapObject.transform.TransformPoint(mapMesh.sharedMesh.vertices[i]));
            if (worldSpacePoint.X > MaxBounds.X)
            {
                MaxBounds.X = worldSpacePoint.X;
            }
            if (worldSpacePoint.X < MinBounds.X)
            {
                MinBounds.X = worldSpacePoint.X;
            }
            if (worldSpacePoint.Z > MaxBounds.Y)
            {
                MaxBounds.Y = worldSpacePoint.Z;
            }
            if (worldSpacePoint.Z < MinBounds.Y)
            {
                MinBounds.Y = worldSpacePoint.Z;
            }
        }
        Origin = MinBounds;
        // World units per pixel. InverseCellSize becomes infinite on a zero-width axis.
        CellSize.X = (MaxBounds.X - MinBounds.X) / Bitmap.width;
        CellSize.Y = (MaxBounds.Y - MinBounds.Y) / Bitmap.height;
        InverseCellSize.X = 1 / CellSize.X;
        InverseCellSize.Y = 1 / CellSize.Y;
        MapWidth = MaxBounds.X - MinBounds.X;
        MapHeight = MaxBounds.Y - MinBounds.Y;
    }
}
