/*
 * Each frame, while decals are enabled in both places, this runs DecalManager.Sync so expired
 * decals leave their buckets and active ones update, then draws every non-empty bucket as one
 * combined mesh with the material of the bucket's first decal. VertexFormat holds reusable
 * per-batch arrays, and meshes are cached per template. A cached mesh is destroyed once its
 * template no longer heads a non-empty bucket.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecalRenderer : MonoBehaviour 
{
    public static bool ENABLED = true;

    private Dictionary<DecalTemplate, Mesh> m_meshCache;

    /// <summary>
    /// Arrays for a batch of quads: 4 vertices, 4 UVs and 4 colors and 6 triangle indices per
    /// decal.
    /// </summary>
    private class VertexFormat
    {
        public Vector3[] Vertices;
        public Vector2[] UvCoords;
        public int[] Triangles;
        public Color[] Colors;

        /// <summary>
        /// Starting at -1 makes the first allocate call always create arrays, even for size 0.
        /// </summary>
        private int m_size = -1;


        public void allocate(int size)
        {
            // Arrays are rebuilt only when the decal count changes; an equal count reuses them and
            // CreateMesh overwrites every entry. Example: 3 decals gives 12 vertices and 18
            // indices.
            if ( size != m_size )
            {
                m_size      = size;
                Vertices    = new Vector3[ 4 * size  ];
                UvCoords    = new Vector2[ 4 * size  ];
                Triangles   = new int[ 6 * size ];
                Colors      = new Color[ 4 * size ];
                for(int c = 0; c < 4*size; ++c )
                {
                    Colors[c] = Color.white;
                }
            }
        }
    }

    private List<VertexFormat> m_vertexFormats;

    void Start()
    {
        this.useGUILayout = false;
        m_meshCache = new Dictionary<DecalTemplate, Mesh>();
        m_vertexFormats = new List<VertexFormat>();
    }

    void OnDestroy()
    {
        foreach (Mesh cachedMesh in m_meshCache.Values)
        {
            Destroy(cachedMesh);
        }
        m_meshCache.Clear();
        m_meshCache = null;
    }

    void Update()
    {
        if (DecalRenderer.ENABLED && InitQualitySettings.UseDynamicDecals)
        {
            DecalManager.Sync();

            int bucketIndex = 0;
            foreach (List<Decal> list in DecalManager.ActiveDecals.Values)
            {
                if (list.Count > 0)
                {
                    // Buffers are indexed by position among non-empty buckets and grow one at a
                    // time, so a buffer can serve a different bucket on a later frame; allocate
                    // then resizes it if the count differs.
                    if(bucketIndex >= m_vertexFormats.Count)
                    {
                        m_vertexFormats.Add(new VertexFormat());
                    }

                    // The identity matrix means decal positions are drawn as world coordinates;
                    // the bucket key is the material name, so decals whose materials share a name
                    // render with the first decal's material.
                    UnityEngine.Graphics.DrawMesh(CreateMesh(list, m_vertexFormats[bucketIndex]), Matrix4x4.identity, list[0].Template.Material, gameObject.layer);
                    bucketIndex ++;
                }
            }
        }
    }

    private Mesh CreateMesh(List<Decal> decals, VertexFormat vertexFormat)
    {
        int count = decals.Count;

        vertexFormat.allocate(count);  // Should only allocate if changes

        for (int i = 0; i < count; ++i)
        {
            Decal decal = decals[i];
            int vi = i * 4;

            // Decal corners 2 and 3 are stored swapped, giving order 0,1,3,2, so the two triangles
            // below are (0,1,3) and (3,1,2) in decal corners.
            vertexFormat.Vertices[vi] = decal.Vertices[0].Position;
            vertexFormat.Vertices[vi + 1] = decal.Vertices[1].Position;
            vertexFormat.Vertices[vi + 2] = decal.Vertices[3].Position;
            vertexFormat.Vertices[vi + 3] = decal.Vertices[2].Position;

            vertexFormat.UvCoords[vi] = decal.Vertices[0].UV1;
            vertexFormat.UvCoords[vi + 1] = decal.Vertices[1].UV1;
            vertexFormat.UvCoords[vi + 2] = decal.Vertices[3].UV1;
            vertexFormat.UvCoords[vi + 3] = decal.Vertices[2].UV1;

            // All four corners take the colour of decal vertex 0.
            vertexFormat.Colors[vi] = decal.Vertices[0].Color1;
            vertexFormat.Colors[vi + 1] = decal.Vertices[0].Color1;
            vertexFormat.Colors[vi + 2] = decal.Vertices[0].Color1;
            vertexFormat.Colors[vi + 3] = decal.Vertices[0].Color1;

            int ti = i * 6;
            // Example: for i = 1, vi = 4 and ti = 6, so indices 6..11 are 4,5,6,6,5,7.
            vertexFormat.Triangles[ti] = vi;
            vertexFormat.Triangles[ti + 1] = vi + 1;
            vertexFormat.Triangles[ti + 2] = vi + 2;
            vertexFormat.Triangles[ti + 3] = vi + 2;
            vertexFormat.Triangles[ti + 4] = vi + 1;
            vertexFormat.Triangles[ti + 5] = vi + 3;
        }

        // Pruning runs only when a new template key is added, before adding it, so the cache holds
        // at most the templates that currently head a bucket plus the new one.
        DecalTemplate template = decals[0].Template;
        if (!m_meshCache.ContainsKey(template))
        {
            PruneMeshCache();
            m_meshCache.Add(template, new Mesh());
        }
        Mesh mesh = m_meshCache[template];

        // Clears the mesh data while keeping the mesh itself for reuse.
        mesh.Clear();

        // Vertices are set before triangles so that, after Clear, every triangle index refers to
        // an existing vertex.
        mesh.vertices = vertexFormat.Vertices;
        mesh.uv = vertexFormat.UvCoords;
        mesh.triangles = vertexFormat.Triangles;
        mesh.colors = vertexFormat.Colors;

        return mesh;
    }

    private void PruneMeshCache()
    {
        // Starts from all cached templates, removes each one that heads a non-empty bucket, and
        // destroys the meshes of the rest.
        List<DecalTemplate> stale = new List<DecalTemplate>(m_meshCache.Keys);
        foreach (List<Decal> list in DecalManager.ActiveDecals.Values)
        {
            if (list.Count > 0)
            {
                stale.Remove(list[0].Template);
            }
        }
        foreach (DecalTemplate key in stale)
        {
            Destroy(m_meshCache[key]);
            m_meshCache.Remove(key);
        }
    }
}
