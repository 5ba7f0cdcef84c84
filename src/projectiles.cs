/*
 * Defines the vertex data and the pooled projectile that ProjectileManager updates and
 * ProjectileRenderer draws. Initialize resets a pooled instance for a new shot and spawns its fire
 * effect; each Update re-aims, moves by speed times time and rebuilds four world-space corners
 * from a TRS matrix. When less than one step remains, it spawns the death effect and stages itself
 * for retirement through the manager.
 */
using UnityEngine;
using utils;

/// <summary>
/// Vertex data.
/// </summary>
public class GLVertexData
{
	public Vector3 Position;
	public Vector2 UV1;
	public Color Color1;
	
	public GLVertexData(Vector3 pos, Vector2 uv1, Color color1)
	{
		Position = pos;
		UV1 = uv1;
		Color1 = color1;
	}
}

/// <summary>
/// Projectile.
/// </summary>
public class Projectile
{
	/// <summary>
	/// Corners of a unit square in the XZ plane, in the same order as the UVs set in the
	/// constructor; the matrix scales, rotates and places them each Update.
	/// </summary>
	public static Vector3[] VeretxReferencePosition = new Vector3[]
    {
		new Vector3(-0.5f, 0, 0.5f),
		new Vector3(0.5f, 0, 0.5f),
		new Vector3(0.5f, 0, -0.5f),
		new Vector3(-0.5f, 0, -0.5f)
	};
    
    /// <summary>
    /// Extra 90 degree turn about X applied to effect rotations.
    /// </summary>
    private static Quaternion m_rotOffset = Quaternion.Euler(90, 0, 0);
    
    public GLVertexData[] Vertices;
    
    private int m_targetID;
    private int m_lutIndex;
    private Vector3 m_sourcePosition;
    private Vector3 m_targetOffset;
    private Vector3 m_position;
    private Vector3 m_lastKnownTargetPosition;
    /// <summary>
    /// Built as (Height, 1, Width), so template Height stretches the quad along local X and Width
    /// along local Z, the forward axis of LookRotation.
    /// </summary>
    private Vector3 m_scale;
    private Quaternion m_rotation;
    private Matrix4x4 m_matrix;
    private ProjectileTemplate m_template;
    
    public Vector3 Position
    {
        get{ return m_position; }
    }
    
    public Vector3 TargetOffset
    {
        get{ return m_targetOffset; }
    }

    public ProjectileTemplate Template { get { return m_template; } }
	
	/// <summary>
	/// Initializes a new instance of the <see cref="Projectile"/> class.
	/// This can only be called by the ProjectileManager.
	/// </summary>
	public Projectile()
	{
		// Allocated once per pooled instance; afterwards only positions and colours change. The
		// Vector3 UVs convert to Vector2 by dropping z.
		Vertices = new GLVertexData[4]
        {
			new GLVertexData( Vector3.zero, new Vector3( 1, 1, 0 ), Color.white ),
			new GLVertexData( Vector3.zero, new Vector3( 1, 0, 0 ), Color.white ),
			new GLVertexData( Vector3.zero, new Vector3( 0, 0, 0 ), Color.white ),
			new GLVertexData( Vector3.zero, new Vector3( 0, 1, 0 ), Color.white )
		};
    }

    public void Initialize(ProjectileTemplate template, Transform transform, int targetID, Vector3 targetPos, int lutIndex)
    {
        m_template = template;
        m_lutIndex = lutIndex;
        // Random offset per axis within plus or minus TargetOffsetRange, lifted by 1 on y; e.g. a
        // range of 0.5 gives x and z in [-0.5, 0.5] and y in [0.5, 1.5].
        m_targetOffset = new Vector3(Random.Range(-m_template.TargetOffsetRange, m_template.TargetOffsetRange),
            1 + Random.Range(-m_template.TargetOffsetRange, m_template.TargetOffsetRange),
            Random.Range(-m_template.TargetOffsetRange, m_template.TargetOffsetRange));
        m_targetID = targetID;
        m_sourcePosition = transform.position;
        m_position = transform.position;
        m_lastKnownTargetPosition = targetPos;
        m_lastKnownTargetPosition += m_targetOffset;
        m_scale = new Vector3(template.Height, 1, template.Width);

        // Direction alignments aim now, which also refreshes m_lastKnownTargetPosition from the
        // target's store; other alignments keep the passed position plus offset until the first
        // Update.
        switch(m_template.Alignment)
        {
            case AlignmentType.DirectionAlignedOnce:
            case AlignmentType.DirectionAlignedConstant:
                m_rotation = Quaternion.LookRotation(GetNormalizedDirectionToTarget());
                break;
            case AlignmentType.ParentAlignedOnce:
                m_rotation = transform.rotation;
                break;
            default:
                m_rotation = Quaternion.identity;
                break;
        }
        m_matrix = Matrix4x4.TRS(m_position, m_rotation, m_scale);
        Vertices[0].Color1 = Color.white;
        Vertices[1].Color1 = Color.white;
        Vertices[2].Color1 = Color.white;
        Vertices[3].Color1 = Color.white;
        // Uses the source transform's rotation, not m_rotation.
        CreateFireFX(transform.rotation);
    }

    public void dispose()
    {
        m_template = null;
    }
    
    public int LUTIndex()
    {
        return m_lutIndex;
    }

    /// <summary>
	/// Update the sprite's data.
	/// </summary>
    public void Update(float time)
    {
        // An invalidated target is dropped by resetting the id to 0 for the rest of the flight.
        if(ProjectileManager.InvalidTarget(m_targetID))
        {
            m_targetID = 0;
        }
        
		Vector3 direction = GetNormalizedDirectionToTarget();
        float distanceToTravel = m_template.Speed * time;

		// Moves only while a full step still fits; e.g. speed 0.2 and time 1 give a step of 0.2,
		// so with 0.15 left it stops short and retires. A target position of exactly Vector3.zero
		// ends the flight at once.
		if( m_lastKnownTargetPosition != Vector3.zero &&
			Vector3.Distance( m_lastKnownTargetPosition, m_position ) >= distanceToTravel)
        {
            m_position += direction * distanceToTravel;

			if( m_template.Alignment == AlignmentType.DirectionAlignedConstant )
			{
				// Get the direction and rotate towards it before building the matrix
                m_rotation = Quaternion.LookRotation( direction );
			}

			// Recalculate our transform matrix
            m_matrix.SetTRS( m_position, m_rotation, m_scale );
			
			Vertices[0].Position = m_matrix.MultiplyPoint( VeretxReferencePosition[0] );
			Vertices[1].Position = m_matrix.MultiplyPoint( VeretxReferencePosition[1] );
			Vertices[2].Position = m_matrix.MultiplyPoint( VeretxReferencePosition[2] );
			Vertices[3].Position = m_matrix.MultiplyPoint( VeretxReferencePosition[3] );
		}
		else
		{
			CreateDeathFX();
			ProjectileManager.RetireProjectile( this );
		}
    }

    private void CreateFireFX(Quaternion rotation)
    {
        if(m_template.FireFX != null)
        {
            if(combat.CombatDispatcher.instance.OnVisualDamage != null)
            {
                combat.CombatDispatcher.instance.OnVisualDamage(m_targetID, m_sourcePosition);
            }
            GameObject retVal = ObjectPool.GetInstance(m_template.FireFX, m_position, rotation * m_rotOffset);
            UnityUtils.SetLUT(retVal, LUTIndex());
            
            // Timeout is the longest duration plus start lifetime among child systems, e.g. 1.5 +
            // 0.5 and 2 + 0.3 give 2.3.
            float duration = 0;
            ParticleSystem[] particles = retVal.GetComponentsInChildren<ParticleSystem>();
            if( particles != null )
            {
                foreach( ParticleSystem particle in particles )
                {
                    duration = Mathf.Max( duration, particle.duration + particle.startLifetime );
                }
                ProjectileManager.RetireFX( duration, m_template.FireFX, retVal );
            }
            else
            {
                ProjectileManager.RetireFX( 1.0f, m_template.FireFX, retVal );
            }
        }
    }
    
    private void CreateDeathFX()
    {
        if( m_template.DeathFX != null )
        {
            Quaternion rotation = Quaternion.identity;
            if( m_template.AlignDeathFX )
            {
                rotation = m_rotation * m_rotOffset;
            }
            
            GameObject retVal = ObjectPool.GetInstance( m_template.DeathFX, m_lastKnownTargetPosition, rotation );
            UnityUtils.SetLUT(retVal, LUTIndex());
            // Only a particle system on the effect's root sets the timeout, without its start
            // lifetime; otherwise the effect is returned after 5.
            ParticleSystem particleSystem = retVal.GetComponent<ParticleSystem>();
            
            if( particleSystem != null )
            {
                ProjectileManager.RetireFX( particleSystem.duration , m_template.DeathFX, retVal);
            }
            else
            {
                ProjectileManager.RetireFX( 5.0f , m_template.DeathFX, retVal);
            }
        }
    }
    
    private Vector3 GetNormalizedDirectionToTarget()
    {
        // With a store, the aim point moves from the target's position toward the source by 0.3
        // times the smaller of the x and z bounds, which OnAdjustedRadius may change, plus the
        // shot's offset; e.g. radius 2 aims 0.6 units toward the shooter. Without a store the last
        // aim point is kept.
        Engine.ObjectManager.Store store = Engine.ObjectManager.instance.getStore(m_targetID);
        if(store != null)
        {
            float radius = Mathf.Min(store.unitAi.Bounds.x, store.unitAi.Bounds.z);
            if(combat.CombatDispatcher.instance.OnAdjustedRadius != null)
            {
                combat.CombatDispatcher.instance.OnAdjustedRadius(m_targetID, ref radius);
            }
            Vector3 newTarget = m_sourcePosition;
            newTarget -= store.position;
            newTarget.Normalize();
            newTarget *= (radius) * 0.3f;
            m_lastKnownTargetPosition = store.position;
            m_lastKnownTargetPosition += newTarget;
            m_lastKnownTargetPosition += m_targetOffset;
        }
        return Vector3.Normalize(m_lastKnownTargetPosition - m_position);
    }
}
