using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The meshes of one material of a GPUSkin, merged into one mesh whose vertices carry the index
/// of their bone (the child they came from) in the second uv channel; drawn with the material of
/// its bones and their matrices.
/// </summary>
public class GPUSkinInstance
{
	private string m_name;
	private List<MeshFilter> m_bones = new List<MeshFilter>();
	private Mesh m_mesh;
	private Material m_material;
	private Matrix4x4[] m_boneMatrices;
	private bool m_active;

	public GPUSkinInstance(string name)
	{
		m_name = name;
	}

	public void RegisterBone(MeshFilter filter)
	{
		m_bones.Add(filter);
		m_material = filter.renderer.sharedMaterial;
	}

	public void FinalizeCache()
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Vector2> boneIndices = new List<Vector2>();
		List<int> triangles = new List<int>();
		for (int bone = 0; bone < m_bones.Count; ++bone)
		{
			Mesh mesh = m_bones[bone].mesh;
			if (mesh == null)
			{
				continue;
			}
			int offset = vertices.Count;
			Vector3[] meshVertices = mesh.vertices;
			vertices.AddRange(meshVertices);
			Vector2[] meshUVs = mesh.uv;
			for (int i = 0; i < meshVertices.Length; ++i)
			{
				uvs.Add(meshUVs != null && i < meshUVs.Length ? meshUVs[i] : Vector2.zero);
				boneIndices.Add(new Vector2(bone, 0.0f));
			}
			foreach (int index in mesh.triangles)
			{
				triangles.Add(index + offset);
			}
		}
		m_mesh = new Mesh();
		m_mesh.name = m_name;
		m_mesh.vertices = vertices.ToArray();
		m_mesh.uv = uvs.ToArray();
		m_mesh.uv2 = boneIndices.ToArray();
		m_mesh.triangles = triangles.ToArray();
		m_boneMatrices = new Matrix4x4[m_bones.Count];
	}

	public void SetActive(bool active)
	{
		m_active = active;
	}

	// The bones' matrices relative to the skin's root position, for the shader.
	public void Draw(Matrix4x4 worldMatrix)
	{
		if (!m_active || m_mesh == null)
		{
			return;
		}
		Matrix4x4 inverse = worldMatrix.inverse;
		for (int i = 0; i < m_bones.Count; ++i)
		{
			m_boneMatrices[i] = m_bones[i] != null ? inverse * m_bones[i].transform.localToWorldMatrix : Matrix4x4.identity;
		}
		Graphics.DrawMesh(m_mesh, worldMatrix, m_material, 0);
	}
}
