/*
 * The constructor makes a child of the owner with a copy of the cached material (or a new Diffuse
 * material when the cache has none), tinted and given its render queue. Update builds the mesh
 * again only when the clamped value differs from the last one drawn. The radii and ArcDivision are
 * read on each rebuild, so a change to them shows on the next changed value.
 */
using UnityEngine;

// A ring-shaped clock face drawn as a mesh under its owner: Update(t) fills the ring from twelve
// o'clock clockwise over the fraction t (0 to 1), between InnerRadius and OuterRadius, with
// ArcDivision segments per quarter turn.
public class MetaMapTimerMesh
{
    public float InnerRadius = 1f;
    public float OuterRadius = 2f;
    public int ArcDivision = 6;

    private Mesh m_mesh;
    /// <summary>
    /// -1 lies outside the clamped range, so the first Update always builds the mesh.
    /// </summary>
    private float m_lastValue = -1f;

    public MetaMapTimerMesh(GameObject owner, string name, string materialUrl, Color color, int renderQueue)
    {
        GameObject obj = new GameObject(name);
        obj.transform.parent = owner.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one;
        m_mesh = obj.AddComponent<MeshFilter>().mesh;

        MeshRenderer meshRenderer = obj.AddComponent<MeshRenderer>();
        Material material = utils.MaterialCache.getMaterial(materialUrl);
        meshRenderer.material = material != null ? new Material(material) : new Material(Shader.Find("Diffuse"));
        meshRenderer.material.color = color;
        meshRenderer.material.renderQueue = renderQueue;
    }

    public void Update(float normalizedTime)
    {
        normalizedTime = Mathf.Clamp01(normalizedTime);
        // An unchanged value leaves the mesh as it is, so calling this every frame is cheap.
        if (normalizedTime == m_lastValue) return;
        m_lastValue = normalizedTime;

        // One segment per 1/(4*ArcDivision) of a turn, rounded up, and at least one: with
        // ArcDivision 6, t = 0.5 gives 12 segments of 15 degrees each and t = 0.1 gives ceil(2.4)
        // = 3.
        int segments = Mathf.Max(1, Mathf.CeilToInt(ArcDivision * 4 * normalizedTime));
        Vector3[] vertices = new Vector3[(segments + 1) * 2];
        int[] triangles = new int[segments * 6];
        for (int i = 0; i <= segments; ++i)
        {
            float angle = normalizedTime * 2f * Mathf.PI * i / segments;
            // Sine on x and cosine on y put angle 0 straight up (+y).
            Vector3 dir = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);
            vertices[i * 2] = dir * InnerRadius;
            vertices[i * 2 + 1] = dir * OuterRadius;
            // The last pair of vertices only closes the arc and starts no quad.
            if (i == segments) break;
            int t = i * 6;
            // Each quad is two triangles: inner i, outer i, outer i+1 and inner i, outer i+1,
            // inner i+1.
            triangles[t] = i * 2;
            triangles[t + 1] = i * 2 + 1;
            triangles[t + 2] = i * 2 + 3;
            triangles[t + 3] = i * 2;
            triangles[t + 4] = i * 2 + 3;
            triangles[t + 5] = i * 2 + 2;
        }
        // Clearing first drops the old triangles, so a shorter vertex array never meets indices
        // past its end.
        m_mesh.Clear();
        m_mesh.vertices = vertices;
        // At t = 0 every angle is 0, so all quads would be flat; the empty index list draws
        // nothing.
        m_mesh.triangles = normalizedTime > 0f ? triangles : new int[0];
    }
}
