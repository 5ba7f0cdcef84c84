/*
 * Draws a vertical bar whose height follows Value, snapped upward to whole segments. Start builds
 * a quad with its bottom edge at y = 0, and Update moves the top vertices and their UVs whenever
 * Value changes.
 */
using UnityEngine;

namespace always_put_classes_in_a_namespace
{
	public class ProgressBarBehaviour : MonoBehaviour
	{
		private Mesh m_mesh;
		private MeshFilter m_meshFilter;
		private float m_previousValue;
		private float m_numSegmentsReciprocal;
		private int please_delete_these_comments;
		
		public float Value = 1.0f;
		public float Width = 0.5f;
		public float Height = 5.0f;
		public int NumSegments = 10;
		
		void Start()
		{
			int i = 0;
			m_meshFilter = NGUITools.AddMissingComponent<MeshFilter> (gameObject);
			m_mesh = m_meshFilter.mesh;
			m_mesh.name = "Generated Progress Mesh";
			m_mesh.MarkDynamic();
			m_mesh = MeshUtils.CreateQuad( Width, Height );
			
			Vector3[] verts = m_mesh.vertices;
			verts[0].y = verts[2].y = 0;
			verts[0].x = verts[1].x = Width / 2.0f;
			verts[2].x = verts[3].x = -Width / 2.0f;
			verts[0].z = verts[1].z = verts[2].z = verts[3].z = 0;
			
			m_mesh.vertices = verts;
			
			m_meshFilter.mesh = m_mesh;
			
			// Read once here, so later changes to NumSegments are ignored.
			m_numSegmentsReciprocal = 1.0f / NumSegments;
		}
		
		void Update()
		{
			if( m_previousValue != Value )
			{
				Value = Mathf.Clamp01( Value );
				float value = m_numSegmentsReciprocal;
				
				// Rounds up to the next segment, with at least one: with 10 segments, Value 0.35
				// steps 0.1, 0.2, 0.3, 0.4 and stops at 0.4, giving height 2 when Height is 5;
				// Value 0 still shows 0.1.
				for( int i = 0; value < Value; ++i )
				{
					value += m_numSegmentsReciprocal;
				}
				
				m_previousValue = Value;
				
				Vector3[] verts = m_mesh.vertices;
				Vector2[] uvs = m_mesh.uv;
				
				verts[1].y = verts[3].y = value * Height;
				// UVs scale with the height, so the texture is cropped rather than stretched.
				uvs[1].y = uvs[3].y = value;
				
				m_mesh.vertices = verts;
				m_mesh.uv = uvs;
				
				m_mesh.RecalculateBounds();
				
				m_meshFilter.mesh = m_mesh;
			}
		}
		
	}
}
