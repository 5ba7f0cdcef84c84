using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools reusable Decal objects and groups the active ones into buckets keyed by material name, so
/// each material's decals can be drawn as one mesh.
/// </summary>
public static class DecalManager
{
    /// <summary>
    /// The pool is filled with this many decals at Init and refilled by the same amount each time
    /// it runs empty.
    /// </summary>
    private const int POOL_SIZE_INCREMENT = 12;

	// We may need to purge this at level change as we currently keep and define new decals at each game level.
    private static Stack<Decal> m_decalPool;

    /// <summary>
    /// Exposes the live dictionary rather than a copy, so callers see and can change the same lists
    /// that Sync edits.
    /// </summary>
    public static Dictionary<string, List<Decal>> ActiveDecals
    {
        get { return m_activeDecals; }
    }

    private static List<Decal> m_expiredDecals;
    private static Dictionary<string, List<Decal>> m_activeDecals;
    private static GameObject m_shadowCaster;
    private static Light m_fillLight;

    public static Vector3 ShadowDirection;
    public static Color ShadowColor;

    /// <summary>
    /// Replaces the pool, the expired list and the buckets, dropping whatever they held before.
    /// </summary>
    public static void Init()
    {
        m_shadowCaster = GameObject.Find("DirectionalLightMain");
        GameObject fillA = GameObject.Find("DirectionalLightFillA");

        if (m_shadowCaster != null && fillA != null)
        {
            // The Y component is dropped so that shadows only ever shift across the ground plane.
            DecalManager.ShadowDirection = new Vector3(m_shadowCaster.transform.forward.x, 0.0f, m_shadowCaster.transform.forward.z);
            m_fillLight = fillA.GetComponent<Light>();
            if (m_fillLight != null)
            {
                DecalManager.ShadowColor = m_fillLight.color;
            }
        }

        // Stores the decal particles for reuse when they expire.
        m_decalPool = new Stack<Decal>();
        for (int i = 0; i < POOL_SIZE_INCREMENT; ++i)
        {
            m_decalPool.Push(new Decal());
        }

        // Particles that need to be returned to the pool at the beginning/end of the next frame.
        m_expiredDecals = new List<Decal>();

        // Holds a list of all the decals in the scene for processing into a mesh and displaying.
        m_activeDecals = new Dictionary<string, List<Decal>>();
    }

    /// <summary>
    /// Constructs a Unity GameObject to represent a decal. This uses manually constructed
    /// meshes to form planes, which are then shadow cast and rendered. This appears to be
    /// more performant than a blob shadow.
    /// </summary>
    /// <param name="template">The template to use to construct the decal.</param>
    /// <param name="parent">The new decal object's parent.</param>
    /// <returns>The GameObject representation of the decal.</returns>
    public static GameObject CreateDecalObject(DecalTemplate template, Transform parent)
    {
        /// If for some reason these are null, then find the objects again. Some decals get initialized at the
        /// beginning of each run, and the static variables are sometimes cleared.
        if (m_shadowCaster == null || m_fillLight == null)
        {
            m_shadowCaster = GameObject.Find("DirectionalLightMain");

            GameObject fillA = GameObject.Find("DirectionalLightFillA");

            if (m_shadowCaster != null && fillA != null)
            {
                DecalManager.ShadowDirection = new Vector3(m_shadowCaster.transform.forward.x, 0.0f, m_shadowCaster.transform.forward.z);
                m_fillLight = fillA.GetComponent<Light>();
                if (m_fillLight != null)
                {
                    DecalManager.ShadowColor = m_fillLight.color;
                }
            }
        }

        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(-template.Width / 2.0f, template.Offset, template.Height / 2.0f),
            new Vector3(template.Width / 2.0f, template.Offset, template.Height / 2.0f),
            new Vector3(-template.Width / 2.0f, template.Offset, -template.Height / 2.0f),
            new Vector3(template.Width / 2.0f, template.Offset, -template.Height / 2.0f)
        };

        // A template at y = 0 with MaxHeightFromGround 5 gives 1, at y = 2.5 it gives 0.5, and at
        // 5 or above it clamps to 0.
        float distFromGround = (template.MaxHeightFromGround - template.transform.position.y) / template.MaxHeightFromGround;
        distFromGround = Mathf.Clamp01(distFromGround);

        // Only the Y rotation is kept, so the quad always lies flat whatever the template's pitch
        // or roll.
        Quaternion rot = Quaternion.Euler(new Vector3(0.0f, template.transform.localEulerAngles.y, 0.0f));
        Matrix4x4 matrix = Matrix4x4.TRS(template.transform.position, rot, template.transform.localScale);

        for (int i = 0; i < 4; ++i)
        {
            // The shadow shift grows with (distFromGround + 1), so the offset ranges from one to
            // two times ShadowOffset.
            vertices[i] = (matrix.MultiplyPoint(vertices[i])) + new Vector3(DecalManager.ShadowDirection.x * template.ShadowOffset * (distFromGround + 1.0f), 0.0f, DecalManager.ShadowDirection.z * template.ShadowOffset * (distFromGround + 1.0f));

            // Worldspace transform applied
            vertices[i] -= template.transform.position;
        }

        mesh.vertices = vertices;
        mesh.uv = DecalManager.ComputeUV(template);

        mesh.colors = new Color[4]
        {
            Color.white - template.Tint,
            Color.white - template.Tint,
            Color.white - template.Tint,
            Color.white - template.Tint
        };

        // The two triangles share the 1-2 edge and follow the top-left, top-right, bottom-left,
        // bottom-right vertex order used above.
        mesh.triangles = new int[6]
        {
            0, 1, 2,
            2, 1, 3
        };

        GameObject go = new GameObject(template.Material.name);
        go.transform.parent = parent;
        go.AddComponent<MeshRenderer>();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        mf.renderer.material = template.Material;

        return go;
    }

    /// <summary>
    /// Unlike the overload above, this one leaves the vertices in world space, adds no shadow
    /// offset and sets no parent.
    /// </summary>
    public static GameObject CreateDecalObject(DecalTemplate template)
    {
        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(-template.Width / 2.0f, template.Offset, template.Height / 2.0f),
            new Vector3(template.Width / 2.0f, template.Offset, template.Height / 2.0f),
            new Vector3(-template.Width / 2.0f, template.Offset, -template.Height / 2.0f),
            new Vector3(template.Width / 2.0f, template.Offset, -template.Height / 2.0f)
        };

        float distFromGround = (template.MaxHeightFromGround - template.transform.position.y) / template.MaxHeightFromGround;
        distFromGround = Mathf.Clamp01(distFromGround);

        Quaternion rot = Quaternion.Euler(new Vector3(0.0f, template.transform.localEulerAngles.y, 0.0f));
        Matrix4x4 matrix = Matrix4x4.TRS(template.transform.position, rot, template.transform.localScale);

        for (int i = 0; i < 4; ++i)
        {
            vertices[i] = (matrix.MultiplyPoint(vertices[i]));
        }

        mesh.vertices = vertices;
        mesh.uv = DecalManager.ComputeUV(template);

        mesh.colors = new Color[4]
        {
            Color.white - template.Tint,
            Color.white - template.Tint,
            Color.white - template.Tint,
            Color.white - template.Tint
        };

        mesh.triangles = new int[6]
        {
            0, 1, 2,
            2, 1, 3
        };

        GameObject go = new GameObject(template.Material.name);
        go.AddComponent<MeshRenderer>();
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = mesh;
        mf.renderer.material = template.Material;

        return go;
    }

    /// <summary>
    /// Constructs a Decal instance.
    /// </summary>
    /// <param name="template">The template to initialize the decal with.</param>
    /// <returns>The pooled decal.</returns>
    public static Decal Create(DecalTemplate template)
    {
        Decal decal = DecalManager.GetFromPool();
        decal.Initialize(null, template);

        if (decal.Template == null)
        {
            // Decal.Template is read just after this check, so a null template would still throw
            // there.
            Logger.Bomb("null decal template " + template.name);
        }

        string bucketName = decal.Template.BucketName;

        // Create a new list if none exists.
        if (!m_activeDecals.ContainsKey(bucketName))
        {
            m_activeDecals.Add(bucketName, new List<Decal>());
        }

        return decal;
    }

    /// <summary>
    /// Removal is deferred to Sync so that no bucket list changes while Sync is iterating over it.
    /// </summary>
    public static void Recycle(Decal decal)
    {
        m_expiredDecals.Add(decal);
    }

    public static void Disable(Decal decal)
    {
        if (!m_activeDecals.ContainsKey(decal.Template.BucketName))
        {
            return;
        }

        if (m_activeDecals[decal.Template.BucketName].Contains(decal))
        {
            m_activeDecals[decal.Template.BucketName].Remove(decal);
        }
    }

    /// <summary>
    /// This throws if the bucket does not exist, so Create must have run for this material first.
    /// </summary>
    public static void Enable(Decal decal)
    {
        if (!m_activeDecals[decal.Template.BucketName].Contains(decal))
        {
            m_activeDecals[decal.Template.BucketName].Add(decal);
        }
    }

    /// <summary>
    /// Decals are updated first, and expired ones are returned to the pool afterwards, so an
    /// expired decal still gets one last Update.
    /// </summary>
    public static void Sync()
    {
        foreach (KeyValuePair<string, List<Decal>> pair in m_activeDecals)
        {
            foreach (Decal d in pair.Value)
            {
                d.Update();
            }
        }

        if (m_expiredDecals.Count > 0)
        {
            foreach (Decal d in m_expiredDecals)
            {
                if (m_activeDecals.ContainsKey(d.Template.BucketName))
                {
                    m_activeDecals[d.Template.BucketName].Remove(d);
                }
                // A decal that is recycled twice before Sync gets pushed onto the pool twice.
                m_decalPool.Push(d);
            }
            m_expiredDecals.Clear();
        }
    }

	/// <summary>
	/// Clears all expired, active and pooled decals at once for a level reset, leaving less work for the Garbage Collector.
	/// </summary>
	public static void Reset()
	{
		// Just wanted to reduce work for the GC.
		for(int l=0;l<m_expiredDecals.Count;l++)
		{
			m_expiredDecals[l] = null;
		}
		m_expiredDecals.Clear();

		foreach (List<Decal> list in m_activeDecals.Values) // These are list of decals
        {
			for(int l=0;l<list.Count;l++)
			{
				list[l] = null; // Make sure to set to null
			}
        }

        m_activeDecals.Clear();

        m_decalPool.Clear();
	}

    /// <summary>
    /// Assumes a square atlas. With NumAtlasTextures 4 and index 3, width is 2, the column is 1 and
    /// Y is 2 - 1 = 1, so UVs span (0.5..1, 0..0.5).
    /// </summary>
    public static Vector2[] ComputeUV(DecalTemplate template)
    {
        int width = (int)System.Math.Sqrt((double)template.NumAtlasTextures);

        int atlasIndex = template.TextureAtlasIndex % width;
        // V is counted from the top, so row 0 starts at v = 1 and the quad extends downward by
        // texBorder.
        int atlasIndexY = width - ((template.TextureAtlasIndex - atlasIndex) / width);

        float texBorder = 1.0f / (float)width;

        Vector2 UVBase = new Vector2(texBorder * (float)atlasIndex, texBorder * (float)atlasIndexY);

        Vector2[] computedUV = new Vector2[4];
        computedUV[0] = new Vector2(UVBase.x, UVBase.y);
        computedUV[1] = new Vector2(UVBase.x + texBorder, UVBase.y);
        computedUV[2] = new Vector2(UVBase.x, UVBase.y - texBorder);
        computedUV[3] = new Vector2(UVBase.x + texBorder, UVBase.y - texBorder);

        return computedUV;
    }

    private static int GetTotalActive()
    {
        int total = 0;
        if (m_activeDecals != null)
        {
            foreach (List<Decal> list in m_activeDecals.Values)
            {
                total += list.Count;
            }
        }

        return total;
    }

    /// <summary>
    /// Lazily runs Init if it has not been called, and grows the pool by POOL_SIZE_INCREMENT
    /// whenever it is empty.
    /// </summary>
    private static Decal GetFromPool()
    {
        // Additional safety to normalized decal usage.
        if (m_decalPool == null)
        {
            Init();
        }

        if (m_decalPool.Count <= 0)
        {
            for (int i = 0; i < POOL_SIZE_INCREMENT; ++i)
            {
                m_decalPool.Push(new Decal());
            }
        }
        return m_decalPool.Pop();
    }
}
