/*
 * Flattens a mesh's vertices, normals, two UV sets, colors and triangles into float and int arrays
 * that Unity can serialize, and rebuilds a new Mesh from them. The arrays can come from a
 * MeshFilter, whose vertices and normals are first baked into world space, from a Mesh as is, or
 * from a ThreadSafeMesh that holds arrays read from a Mesh earlier. Conversion in both directions
 * goes through the MeshUtils helpers. Deserialize either returns the rebuilt mesh or attaches it
 * to a game object through a newly added MeshFilter.
 */
using UnityEngine;
using System;

[System.Serializable]
public class MeshSerializer
{
	[SerializeField]
	private float[] m_vertices;
	[SerializeField]
	private float[] m_normals;
	[SerializeField]
	private float[] m_uv1;
	[SerializeField]
	private float[] m_uv2;
	[SerializeField]
	private float[] m_color;
	[SerializeField]
	private int[] m_triangles;
	
	public MeshSerializer()
	{
		
	}
	
	public MeshSerializer(MeshFilter meshFilter)
	{
		// Vertices are baked into world space, so the stored mesh no longer depends on the
		// object's transform; normals are transformed into world space as well.
		Vector3[] vertices = new Vector3[meshFilter.mesh.vertexCount];
		Matrix4x4 localToWorld = meshFilter.gameObject.transform.localToWorldMatrix;
		for (int i = 0; i < vertices.Length; ++i) {
			vertices[i] = localToWorld.MultiplyPoint(meshFilter.mesh.vertices[i]);
		}
		
		m_vertices = MeshUtils.Vector3ToFloat(vertices);
		Vector3[] normals = meshFilter.mesh.normals;
		// Normals are transformed by the inverse transpose so they stay perpendicular to surfaces
		// under non-uniform scale, and are renormalized because scaling changes their length.
		Matrix4x4 normalMatrix = localToWorld.inverse.transpose;
		for (int i = 0; i < normals.Length; ++i) {
			normals[i] = normalMatrix.MultiplyVector(normals[i]).normalized;
		}
		m_normals = MeshUtils.Vector3ToFloat(normals);
		m_uv1 = MeshUtils.Vector2ToFloat(meshFilter.mesh.uv);
		// The mesh's uv1 channel is stored in m_uv2, and Deserialize writes m_uv2 back to uv1, so
		// each channel returns to where it came from.
		m_uv2 = MeshUtils.Vector2ToFloat(meshFilter.mesh.uv1);
		m_color = MeshUtils.ColorToFloat(meshFilter.mesh.colors);
		m_triangles = meshFilter.mesh.triangles;
	}
	
	public MeshSerializer(Mesh mesh)
	{
		m_vertices = MeshUtils.Vector3ToFloat(mesh.vertices);
		m_normals = MeshUtils.Vector3ToFloat(mesh.normals);
		m_uv1 = MeshUtils.Vector2ToFloat(mesh.uv);
		m_uv2 = MeshUtils.Vector2ToFloat(mesh.uv1);
		m_color = MeshUtils.ColorToFloat(mesh.colors);
		m_triangles = mesh.triangles;
	}
	
	public MeshSerializer(ThreadSafeMesh mesh)
	{
		m_vertices = MeshUtils.Vector3ToFloat(mesh.Vertices);
		m_normals = MeshUtils.Vector3ToFloat(mesh.Normals);
		m_uv1 = MeshUtils.Vector2ToFloat(mesh.UV1);
		m_uv2 = MeshUtils.Vector2ToFloat(mesh.UV2);
		m_color = MeshUtils.ColorToFloat(mesh.Color);
		m_triangles = mesh.Triangles;
	}
	
	public struct ThreadSafeMesh
	{
		public Vector3[] Vertices;
		public Vector3[] Normals;
		public Vector2[] UV1;
		public Vector2[] UV2;
		public Color[] Color;
		public int[] Triangles;
		
		/// <summary>
		/// Copies out the array references at construction, so later serialization reads only these
		/// fields and not the Mesh.
		/// </summary>
		public ThreadSafeMesh(Mesh mesh)
		{
			Vertices = mesh.vertices;
			Normals = mesh.normals;
			UV1 = mesh.uv;
			UV2 = mesh.uv1;
			Color = mesh.colors;
			Triangles = mesh.triangles;
		}
	}
	
	public void Deserialize(ref GameObject gameObject)
	{
		
		// Adds a new MeshFilter on each call; the ref parameter itself is never reassigned.
		MeshFilter mf = gameObject.AddComponent<MeshFilter>();
		mf.mesh = Deserialize();
	}
	
	public Mesh Deserialize()
	{
		Mesh mesh = new Mesh();
		// Vertices are assigned before triangles, because Unity checks triangle indices against
		// the vertex count already set.
		mesh.vertices = MeshUtils.FloatToVector3(m_vertices);
		mesh.normals = MeshUtils.FloatToVector3(m_normals);
		mesh.uv = MeshUtils.FloatToVector2(m_uv1);
		mesh.uv1 = MeshUtils.FloatToVector2(m_uv2);
		mesh.colors = MeshUtils.FloatToColor(m_color);
		mesh.triangles = m_triangles;
		return mesh;
	}
}
