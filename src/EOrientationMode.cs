/// <summary>
/// How a spline controller orients its nodes: by the node's own rotation, or facing the next node.
/// </summary>
public enum EOrientationMode
{
    NODE,
    TANGENT
}
