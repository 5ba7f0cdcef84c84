/*
 * Builds a terrain mesh from an atlas template once at start and binds the atlas texture to the
 * material. It then draws that mesh every frame with no transform.
 */
using UnityEngine;
using utils;

public class ManagerUpdater : MonoBehaviour
{
    public TerrainAtlasTemplate template;
    public Material TerrainMaterial;
    private Mesh m_terrainMesh;

	// Use this for initialization
	void Start () 
	{
		TerrainAtlasManager.Initialize();

        m_terrainMesh = TerrainAtlasManager.Create(template);

        TerrainMaterial.SetTexture("_MainTex", TerrainAtlasManager.AtlasTexture);
	}
	
	// Update is called once per frame
	void Update ()
	{
        Graphics.DrawMesh(m_terrainMesh, Matrix4x4.identity, TerrainMaterial, 0);
	}
}
