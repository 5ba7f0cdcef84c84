/*
 * Draws every active projectile bucket after the camera renders, as textured quads through the GL
 * immediate API, one batch per bucket and material pass.
 */
using UnityEngine;
using utils;
using System.Collections.Generic;

public class ProjectileRenderer : MonoBehaviour
{
	void Start()
    {
        // Turns off the OnGUI layout pass for this component.
        this.useGUILayout = false;
    }

    void OnPostRender()
    {
        Dictionary<string, List<Projectile>> projectiles = ProjectileManager.GetProjectiles();
        foreach(List<Projectile> bucket in projectiles.Values)
        {
            DrawBucket(bucket);
        }
    }

    void DrawBucket(List<Projectile> projectileBucket)
    {
        if(projectileBucket.Count == 0)
        {
            return;
        }
        Projectile firstProjectile = projectileBucket[0];
        ProjectileTemplate template = firstProjectile.Template;
        // The first projectile stands for the whole bucket, since buckets are keyed by material
        // and LUT index.
        template.Material.SetFloat("_LUTIndex", firstProjectile.LUTIndex());
		for ( int pass = 0; pass < template.Material.passCount; ++pass )
        {
			// Each pass redraws the whole bucket with the pass set before Begin.
			template.Material.SetPass( pass );
			GL.Begin( GL.QUADS );

            foreach(Projectile projectile in projectileBucket)
            {
                // Each projectile supplies four corner vertices, one quad, positioned by
                // Projectile.Update.
                foreach(GLVertexData data in projectile.Vertices)
                {
                    GL.TexCoord( data.UV1 );
                    GL.Color( data.Color1 );
                    GL.Vertex( data.Position );
                }
            }

			GL.End();
		}
    }
}
