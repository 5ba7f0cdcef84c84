/*
 * Keeps the start size of every child particle system, inactive ones included, proportional to
 * this object's world scale. Start records each system's authored size once, and Update rescales
 * from those stored sizes only when the lossy scale changes, so sizes never compound.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlesScaleBehaviour : MonoBehaviour
{
    private ParticleSystem[] m_particleSystems;
    private List<float> m_storedScales;
    private Vector3 m_previousScale;

    private void Start()
    {
        m_particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>( true );
        m_storedScales = new List<float>();
        m_previousScale = gameObject.transform.lossyScale;

        foreach( ParticleSystem ps in m_particleSystems )
        {
            // Entry i here must stay aligned with m_particleSystems[i] in ScaleParticles.
            m_storedScales.Add( ps.startSize );
        }
        ScaleParticles( m_previousScale );
    }

    private void Update ()
    {
        Vector3 lossyScale = gameObject.transform.lossyScale;

        if( lossyScale != m_previousScale )
        {
            ScaleParticles( lossyScale );
            m_previousScale = lossyScale;
        }
	}

    private void ScaleParticles( Vector3 scale )
    {
        if( m_particleSystems.Length > 0 )
        {
            // Uses the mean of the three axes, e.g. scale (1, 2, 3) gives 2, so a stored size of
            // 0.5 becomes 1.
            float scaleVal = ( scale.x + scale.y + scale.z ) / 3;

            for( int i = 0; i < m_particleSystems.Length; ++i )
            {
                m_particleSystems[i].startSize = m_storedScales[i] * scaleVal;
            }
        }
    }
}
