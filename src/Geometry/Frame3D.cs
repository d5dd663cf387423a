namespace Geometry
{
    /// <summary>
    /// An orientation: a unit quaternion in double precision.
    /// </summary>
    public struct Frame3D
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Frame3D(UnityEngine.Quaternion rotation)
        {
            X = rotation.x;
            Y = rotation.y;
            Z = rotation.z;
            W = rotation.w;
        }

        /// <summary>
        /// As an engine quaternion.
        /// </summary>
        public UnityEngine.Quaternion A()
        {
            return new UnityEngine.Quaternion((float)X, (float)Y, (float)Z, (float)W);
        }
    }
}
