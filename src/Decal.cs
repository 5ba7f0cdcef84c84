/*
 * Builds a four-corner ground decal from a DecalTemplate and keeps its world-space corners in
 * Vertices. Initialize lays out the local quad once. TransformUpdate rebuilds the corner positions
 * from the template's X/Z position and yaw whenever either changes, then adds a fixed
 * shadow-direction offset. Update is the per-frame entry: it gives the decal back to DecalManager
 * once the template is gone, and moves only non-static decals.
 */
using UnityEngine;

public class Decal
{
    private DecalTemplate m_template;
    /// <summary>
    /// Local-space corners, built once in Initialize, so every rebuild starts from the same
    /// untransformed quad.
    /// </summary>
    private GLVertexData[] m_baseVertices;
    private Vector3 m_previousPosition;
    private Vector3 m_decalPosition;
    private Vector3 m_decalOffset;
    private Vector3 m_previousRotation;
    private Matrix4x4 m_decalMatrix;

    public GLVertexData[] Vertices;

    public Decal()
    {
        m_baseVertices = new GLVertexData[4];
        Vertices = new GLVertexData[4];
        m_decalPosition = new Vector3(0f, 0f, 0f);
    }

    public DecalTemplate Template => m_template;

    public void Initialize(Transform parent, DecalTemplate template)
    {
        m_template = template;
        Vector2[] mUVs = DecalManager.ComputeUV(m_template);

        // Corners lie in the XZ plane at height Offset, ordered (-x,+z), (+x,+z), (+x,-z),
        // (-x,-z), and take UVs 3, 2, 0 and 1. Colour is white minus Tint, so a Tint of
        // (0.2,0.2,0.2,0) gives (0.8,0.8,0.8,1).
        m_baseVertices[0] = new GLVertexData(new Vector3(-template.Width  * 0.5f, m_template.Offset,  template.Height * 0.5f), mUVs[3], Color.white - m_template.Tint);
        m_baseVertices[1] = new GLVertexData(new Vector3( template.Width  * 0.5f, m_template.Offset,  template.Height * 0.5f), mUVs[2], Color.white - m_template.Tint);
        m_baseVertices[2] = new GLVertexData(new Vector3( template.Width  * 0.5f, m_template.Offset, -template.Height * 0.5f), mUVs[0], Color.white - m_template.Tint);
        m_baseVertices[3] = new GLVertexData(new Vector3(-template.Width  * 0.5f, m_template.Offset, -template.Height * 0.5f), mUVs[1], Color.white - m_template.Tint);

        m_previousRotation = Vector3.zero;
        // A previous position no object can hold means TransformUpdate below always sees a change
        // and rebuilds the vertices.
        m_previousPosition = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        // Added after the matrix on every rebuild, so it shifts the quad without being scaled or
        // rotated.
        m_decalOffset      = DecalManager.ShadowDirection * m_template.ShadowOffset;

        m_decalMatrix = Matrix4x4.TRS(new Vector3(m_template.transform.position.x, 0, m_template.transform.position.z), (parent != null) ? parent.rotation : m_template.transform.rotation, Vector3.one);
        for (int i = 0; i < 4; ++i)
        {
            // This pass mainly carries UV1 and Color1 into Vertices; TransformUpdate below sets
            // the positions again and never sets UVs.
            Vertices[i] = new GLVertexData(m_decalMatrix.MultiplyPoint(m_baseVertices[i].Position), m_baseVertices[i].UV1, m_baseVertices[i].Color1);
        }

        TransformUpdate();
    }

    public bool Update()
    {
        // After recycling, false tells the caller that this decal is finished.
        if (m_template == null)
        {
            DecalManager.Recycle(this);
            return false;
        }

        if (!m_template.IsStatic)
        {
            TransformUpdate();
        }

        return true;
    }

    private void TransformUpdate()
    {
        // Only yaw is kept, so a tilted template still gives a flat decal, and a change in pitch
        // or roll alone never triggers a rebuild.
        Vector3 mRotation = m_template.transform.rotation.eulerAngles;
        mRotation.x = 0;
        mRotation.z = 0;

        if (m_template.transform.position != m_previousPosition || mRotation != m_previousRotation)
        {
            m_previousPosition = m_template.transform.position;
            m_previousRotation = mRotation;

            // Height is dropped, and m_decalPosition.y stays at the 0 set in the constructor.
            m_decalPosition.x = m_previousPosition.x;
            m_decalPosition.z = m_previousPosition.z;

            Vector3 mScale = Vector3.one;

            if (m_template.StartHeight != m_template.EndHeight)
            {
                // Example: StartHeight 0, EndHeight 10 and y 5 give 0.5, so scale 1.25 and mid
                // grey; the clamp holds both values outside that range. With equal heights the
                // scale stays 1 and the colours are left as they were.
                float mHeightPct = Mathf.Clamp01((m_template.transform.position.y - m_template.StartHeight) / (m_template.EndHeight - m_template.StartHeight));
                float mValue     = Mathf.Lerp(1.0f, 1.5f, mHeightPct);
                mScale = new Vector3(mValue, mValue, mValue);

                Color mColor = Color.Lerp(Color.white, Color.black, mHeightPct);
                for (int i = 0; i < 4; ++i)
                {
                    Vertices[i].Color1 = mColor;
                }
            }

            m_decalMatrix = Matrix4x4.TRS(m_decalPosition, Quaternion.Euler(mRotation), mScale);
            for (int i = 0; i < 4; ++i)
            {
                Vertices[i].Position = m_decalMatrix.MultiplyPoint(m_baseVertices[i].Position) + m_decalOffset;
            }
        }
    }
}
