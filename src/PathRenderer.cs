/*
 * After the camera renders, draws debug paths as white GL lines whenever a handler is registered
 * on CombatDispatcher.OnDebugPaths; the handler emits the vertices between GL.Begin and GL.End.
 */
using combat;
using UnityEngine;

public class PathRenderer : MonoBehaviour
{
    private Material m_material;
    
    void Start ()
    {
        m_material = Resources.Load<Material>( "World/BuildGridCell" );
    }
    
    void OnPostRender()
    {
        if( CombatDispatcher.instance.OnDebugPaths != null )
        {
            GL.PushMatrix();

            m_material.SetPass( 0 );
            GL.LoadProjectionMatrix( Camera.main.projectionMatrix );

            GL.Begin( GL.LINES );
            GL.Color( Color.white );
            
            CombatDispatcher.instance.OnDebugPaths();
            
            GL.End();
            GL.PopMatrix();
        }
    }
}
