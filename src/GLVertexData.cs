/*
 * Per-corner vertex record holding a position, a three-component UV and a colour.
 */
using UnityEngine;

public class GLVertexData
{
    public Vector3 Position;
    public Vector3 UV1;
    public Color Color1;

    public GLVertexData(Vector3 position, Vector3 uv, Color color)
    {
        this.Position = position;
        this.UV1 = uv;
        this.Color1 = color;
    }
}
