/*
 * Emits short-lived flat quads as one shared mesh that is filled on the CPU and drawn every frame
 * with a custom additive material. GPUParticle only tracks a slot index and an expiry time.
 * GPUParticleSystem owns fixed-size vertex, UV, color, normal and index arrays sized from
 * PooledParticleCount, and hands out slots from a stack. Each frame, Update retires expired
 * particles, emits new ones while the emit window lasts, re-uploads the arrays if anything
 * changed, then draws the mesh. Once emission has ended and no particle remains, it destroys its
 * GameObject instead. Start must run before Update, since it allocates every array and the pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a particle's slot in the shared arrays and the time it expires; position, velocity and
/// timing live only in the system's mesh arrays.
/// </summary>
public class GPUParticle
{
    /// <summary>
    /// Each particle is a quad of four vertices drawn as two triangles, hence four vertex entries
    /// and six index entries per slot.
    /// </summary>
    public const int VERTEX_STRIDE = 4;
    public const int INDEX_STRIDE = 6;

    float m_endTime;
    int m_id;
    int m_arrayID;

    public GPUParticle(int id)
    {
        m_id = id;
        // First of this particle's four vertex slots: ID 5 gives 20, so it owns vertices 20 to 23.
        m_arrayID = m_id*VERTEX_STRIDE;
    }
        
    public int ID
    {
        get { return m_id; }
    }

    public int ArrayID
    {
        get { return m_arrayID; }
    }

    public void Initialize(float endTime)
    {
        m_endTime = endTime;
    }

    /// <summary>
    /// Returns true once the particle has expired; the comparison is strict, so at a time equal to
    /// the end time the particle is still alive.
    /// </summary>
    public bool Update(float time)
    {
        if(m_endTime < time)
            return true;

        return false;
    }

}

public class GPUParticleSystem : MonoBehaviour
{
    /// <summary>
    /// The per-vertex arrays hold PooledParticleCount*4 entries each, are indexed through
    /// GPUParticle.ArrayID, and are assigned whole to the mesh in SetMesh.
    /// </summary>
    private Color[] m_colorArray;
    private Vector2[] m_uvArray;
    private Vector2[] m_uv2Array;
    private Vector3[] m_vertexArray;
    private Vector3[] m_normalArray;
    private int[] m_triangleArray;

    /// <summary>
    /// Free particles wait on the stack and in-use ones in the active list; CreateParticle and
    /// RetireParticle move each particle from one to the other.
    /// </summary>
    private Stack<GPUParticle> m_particlePool;
    private List<GPUParticle> m_activeParticles;
    private List<GPUParticle> m_expiredParticles;

    private Mesh m_particleMesh;
    private MeshFilter m_meshFilter;
    private MeshRenderer m_meshRenderer;

    private Material m_renderMaterial;

    /// <summary>
    /// Set whenever an array changes, so the mesh is re-uploaded at most once per frame.
    /// </summary>
    private bool m_isDirty;

    bool m_isEmitting = true;
    /// <summary>
    /// Level-load time after which no more particles are emitted.
    /// </summary>
    float m_emitEnd;

    public Texture MainTexture;
    public int PooledParticleCount = 32;
    public int CellColumns = 1;
    public int CellRows = 1;

    public Vector3 EmitterOffset;
    public Vector3 EmitterDimensions;
    public float EmitTime = 1.0f;
    /// <summary>
    /// Particles emitted per frame, not per second; the loop in Update rounds up, so 2.5 emits 3
    /// per frame.
    /// </summary>
    public float Rate = 1.0f;
    public float MinLifeTime = 1.0f;
    public float MaxLifeTime = 1.0f;
    public Color StartColor = Color.white;
    public Color EndColor = Color.black;
    public float ScaleMin = 1.0f;
    public float ScaleMax = 1.0f;
    public float Velocity_X_Min;
    public float Velocity_X_Max;
    public float Velocity_Y_Min;
    public float Velocity_Y_Max;
    public float Velocity_Z_Min;
    public float Velocity_Z_Max;

    float m_threadSafeTime;
    public static bool THREADING_ENABLED = true;

    void Start()
    {
        useGUILayout = false;

        // Because of the push order, the first Pop returns the highest ID, so slots fill from the
        // end of the arrays downward.
        m_particlePool = new Stack<GPUParticle>(PooledParticleCount);
        for (int i = 0; i < PooledParticleCount; i++)
        {
            m_particlePool.Push(new GPUParticle(i));
        }

        m_activeParticles = new List<GPUParticle>(PooledParticleCount);
        m_expiredParticles = new List<GPUParticle>(PooledParticleCount);

        // UV corners are fixed per slot and match the quad corners set in InitParticle: u follows
        // x and v follows z, so vertex 0 at (+x,+z) gets (1,1) and vertex 3 at (-x,-z) gets (0,0).
        m_uvArray = new Vector2[PooledParticleCount*GPUParticle.VERTEX_STRIDE];
        for(int i = 0; i < m_uvArray.Length; i += GPUParticle.VERTEX_STRIDE)
        {                       
            m_uvArray[i].x = 1;
            m_uvArray[i].y = 1;

            m_uvArray[i+1].x = 1;
            m_uvArray[i+1].y = 0;

            m_uvArray[i+2].x = 0;
            m_uvArray[i+2].y = 1;

            m_uvArray[i+3].x = 0;
            m_uvArray[i+3].y = 0;
        }

        m_colorArray = new Color[PooledParticleCount*GPUParticle.VERTEX_STRIDE];
        m_uv2Array = new Vector2[PooledParticleCount*GPUParticle.VERTEX_STRIDE];
        m_vertexArray = new Vector3[PooledParticleCount*GPUParticle.VERTEX_STRIDE];
        m_normalArray = new Vector3[PooledParticleCount*GPUParticle.VERTEX_STRIDE];

        // Every slot starts with all four vertices at the origin, giving zero-area triangles, so
        // unused slots draw nothing until filled; color alpha is set to 0 here and no later code
        // writes it.
        for(int i = 0; i < m_vertexArray.Length; i++)
        {                       
            m_colorArray[i].r = 0;
            m_colorArray[i].g = 0;
            m_colorArray[i].b = 0;
            m_colorArray[i].a = 0;

            m_uv2Array[i].x = 0;
            m_uv2Array[i].y = 0;

            m_normalArray[i].x = 0;
            m_normalArray[i].y = 0;
            m_normalArray[i].z = 0;

            m_vertexArray[i].x = 0;
            m_vertexArray[i].y = 0;
            m_vertexArray[i].z = 0;
        }

        // Two triangles per quad, (0,1,2) and (2,1,3) relative to the slot; slot 1, for example,
        // gives indices 4,5,6 and 6,5,7. The index buffer never changes, so free slots are hidden
        // only by collapsing their vertices.
        m_triangleArray = new int[PooledParticleCount*GPUParticle.INDEX_STRIDE];                        
        int triangleindex = 0;

        for(int i = 0; i < PooledParticleCount; i++)
        {                                                                               
            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE;
            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE+1;
            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE+2;

            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE+2;
            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE+1;
            m_triangleArray[triangleindex++] = i*GPUParticle.VERTEX_STRIDE+3;
        }

        m_particleMesh = new Mesh();

        // The material is created here and destroyed in OnDestroy; texture, cell counts and colors
        // are copied once, so later changes to those fields do not reach it.
        m_renderMaterial = new Material(Shader.Find("Custom/GPUParticleAdditive"));
        m_renderMaterial.SetTexture("_MainTex", MainTexture);
        m_renderMaterial.SetFloat("_CellColumns", CellColumns);
        m_renderMaterial.SetFloat("_CellRows", CellRows);
        m_renderMaterial.SetColor("_StartColor",StartColor);
        m_renderMaterial.SetColor("_EndColor", EndColor);

        // The emit window uses level-load time, the same clock that Update and InitParticle read.
        m_emitEnd = Time.timeSinceLevelLoad + EmitTime;
        m_isEmitting = true;
    }

    void Update()
    {
        // The clock is read once so that expiry checks and the emit cutoff agree for the whole
        // frame.
        m_threadSafeTime = Time.timeSinceLevelLoad;

        if(m_emitEnd < m_threadSafeTime)
        {
            m_isEmitting = false;
        }
        
        //Find all the expired particles
        foreach(GPUParticle particle in m_activeParticles)
        {
            if(particle.Update(m_threadSafeTime))
            {
                // Collected rather than retired here, because RetireParticle removes from
                // m_activeParticles and changing a List during its foreach throws.
                m_expiredParticles.Add(particle);
            }
        }
        
        //Clean up the expired particles
        foreach(GPUParticle particle in m_expiredParticles)
        {                               
            RetireParticle(particle);
        }
        
        m_expiredParticles.Clear();

        if(m_isEmitting)
        {
            for(int i = 0; i < Rate; i++)
            {
                CreateParticle();
            }
        }

        // The upload comes after both retiring and emitting, so a frame's changes cost a single
        // upload.
        if(m_isDirty) SetMesh();

        // Drawn with the identity matrix because vertex positions already include the transform
        // position at spawn, so moving the GameObject later leaves live particles in place;
        // destroying the GameObject triggers OnDestroy.
        if(m_isEmitting || m_activeParticles.Count > 0)
            Graphics.DrawMesh(m_particleMesh, Matrix4x4.identity, m_renderMaterial, 0);
        else
            Object.Destroy(this.gameObject);

    }

    void CreateParticle()
    {
        // An empty pool silently skips the emission, so at most PooledParticleCount particles are
        // alive at once.
        if(m_particlePool.Count > 0)
        {
            Vector3 velocity = new Vector3(
                                           UnityEngine.Random.Range(this.Velocity_X_Min,this.Velocity_X_Max),
                                           UnityEngine.Random.Range(this.Velocity_Y_Min,this.Velocity_Y_Max),
                                           UnityEngine.Random.Range(this.Velocity_Z_Min,this.Velocity_Z_Max)
                                           );
            // The spawn point is uniform in a box of half-extents EmitterDimensions around
            // EmitterOffset; dimensions (1,0,2) give x in [-1,1], y 0 and z in [-2,2] before the
            // offset.
            Vector3 position = new Vector3
                (
                 UnityEngine.Random.Range(-this.EmitterDimensions.x, this.EmitterDimensions.x)+this.EmitterOffset.x,
                 UnityEngine.Random.Range(-this.EmitterDimensions.y, this.EmitterDimensions.y)+this.EmitterOffset.y,
                 UnityEngine.Random.Range(-this.EmitterDimensions.z, this.EmitterDimensions.z)+this.EmitterOffset.z
                 );
            float scale = UnityEngine.Random.Range(this.ScaleMin, this.ScaleMax);
            float lifeTime = UnityEngine.Random.Range(MinLifeTime, MaxLifeTime);
            GPUParticle particle = m_particlePool.Pop();
            InitParticle(particle, scale, position+gameObject.transform.position, velocity, lifeTime);
        }
    }

    /// <summary>
    /// Writes one slot's four corners, velocity and timing, then marks the particle live. The quad
    /// lies flat in the XZ plane at spawn height with half-width scale: scale 0.5 at (2,0,3) spans
    /// x 1.5 to 2.5 and z 2.5 to 3.5. Positions are not moved on the CPU afterwards; velocity goes
    /// into both normals and color RGB, and spawn time and lifetime into uv2, as per-vertex mesh
    /// data.
    /// </summary>
    void InitParticle(GPUParticle particle, float scale, Vector3 position, Vector3 velocity, float lifeTime)
    {                       
        m_vertexArray[particle.ArrayID].x = scale+position.x;
        m_vertexArray[particle.ArrayID].y = position.y;
        m_vertexArray[particle.ArrayID].z = scale+position.z;

        m_vertexArray[particle.ArrayID+1].x = scale+position.x;
        m_vertexArray[particle.ArrayID+1].y = position.y;
        m_vertexArray[particle.ArrayID+1].z = -scale+position.z;

        m_vertexArray[particle.ArrayID+2].x = -scale+position.x;
        m_vertexArray[particle.ArrayID+2].y = position.y;
        m_vertexArray[particle.ArrayID+2].z = scale+position.z;

        m_vertexArray[particle.ArrayID+3].x = -scale+position.x;
        m_vertexArray[particle.ArrayID+3].y = position.y;
        m_vertexArray[particle.ArrayID+3].z = -scale+position.z;

        m_normalArray[particle.ArrayID].x = velocity.x;
        m_normalArray[particle.ArrayID].y = velocity.y;
        m_normalArray[particle.ArrayID].z = velocity.z;
        m_normalArray[particle.ArrayID+1].x = velocity.x;
        m_normalArray[particle.ArrayID+1].y = velocity.y;
        m_normalArray[particle.ArrayID+1].z = velocity.z;
        m_normalArray[particle.ArrayID+2].x = velocity.x;
        m_normalArray[particle.ArrayID+2].y = velocity.y;
        m_normalArray[particle.ArrayID+2].z = velocity.z;
        m_normalArray[particle.ArrayID+3].x = velocity.x;
        m_normalArray[particle.ArrayID+3].y = velocity.y;
        m_normalArray[particle.ArrayID+3].z = velocity.z;

        m_colorArray[particle.ArrayID].r = velocity.x;
        m_colorArray[particle.ArrayID].g = velocity.y;
        m_colorArray[particle.ArrayID].b = velocity.z;
        m_colorArray[particle.ArrayID+1].r = velocity.x;
        m_colorArray[particle.ArrayID+1].g = velocity.y;
        m_colorArray[particle.ArrayID+1].b = velocity.z;
        m_colorArray[particle.ArrayID+2].r = velocity.x;
        m_colorArray[particle.ArrayID+2].g = velocity.y;
        m_colorArray[particle.ArrayID+2].b = velocity.z;
        m_colorArray[particle.ArrayID+3].r = velocity.x;
        m_colorArray[particle.ArrayID+3].g = velocity.y;
        m_colorArray[particle.ArrayID+3].b =  velocity.z;

        m_uv2Array[particle.ArrayID].x = Time.timeSinceLevelLoad;
        m_uv2Array[particle.ArrayID].y = lifeTime;
        m_uv2Array[particle.ArrayID+1].x = Time.timeSinceLevelLoad;
        m_uv2Array[particle.ArrayID+1].y = lifeTime;
        m_uv2Array[particle.ArrayID+2].x = Time.timeSinceLevelLoad;
        m_uv2Array[particle.ArrayID+2].y = lifeTime;
        m_uv2Array[particle.ArrayID+3].x = Time.timeSinceLevelLoad;
        m_uv2Array[particle.ArrayID+3].y = lifeTime;

        // Expiry uses the same clock as Update, so a lifetime of 2 starting at time 10 retires on
        // the first Update whose time exceeds 12.
        particle.Initialize(Time.timeSinceLevelLoad+lifeTime);

        m_activeParticles.Add(particle);

        m_isDirty = true;
    }

    /// <summary>
    /// Collapses the slot's vertices to the origin so its quad stops drawing, then returns it to
    /// the pool; other channels keep their values until InitParticle overwrites them on reuse.
    /// </summary>
    void RetireParticle(GPUParticle particle)
    {
        m_vertexArray[particle.ArrayID].x = 0;
        m_vertexArray[particle.ArrayID].y = 0;
        m_vertexArray[particle.ArrayID].z = 0;

        m_vertexArray[particle.ArrayID+1].x = 0;
        m_vertexArray[particle.ArrayID+1].y = 0;
        m_vertexArray[particle.ArrayID+1].z = 0;

        m_vertexArray[particle.ArrayID+2].x = 0;
        m_vertexArray[particle.ArrayID+2].y = 0;
        m_vertexArray[particle.ArrayID+2].z = 0;

        m_vertexArray[particle.ArrayID+3].x = 0;
        m_vertexArray[particle.ArrayID+3].y = 0;
        m_vertexArray[particle.ArrayID+3].z = 0;

        // Linear search of the active list.
        m_activeParticles.Remove(particle);

        m_particlePool.Push(particle);

        m_isDirty = true;
    }

    void SetMesh()
    {
        // The whole arrays are assigned each time, vertices before triangles, so the indices
        // always refer to vertices that already exist.
        m_particleMesh.vertices = m_vertexArray;
        m_particleMesh.uv = m_uvArray;
        m_particleMesh.uv2 = m_uv2Array;
        m_particleMesh.colors = m_colorArray;
        m_particleMesh.normals = m_normalArray;
        m_particleMesh.triangles = m_triangleArray;
        m_isDirty = false;
    }

    void OnDestroy()
    {
        // The mesh and material were created with new in Start and are not freed along with the
        // GameObject; the null checks cover destruction before Start ran.
        if(m_particleMesh != null) Object.Destroy(m_particleMesh);
        if(m_renderMaterial != null) Object.Destroy(m_renderMaterial);
    }

}
