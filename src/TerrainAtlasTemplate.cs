/*
 * Holds the value texture and four terrain textures read by TerrainAtlasManager.Create.
 */
using UnityEngine;

public class TerrainAtlasTemplate : MonoBehaviour
{
	public Texture2D AtlasValues;
	
	public Texture2D Texture1;
	public Texture2D Texture2;
	public Texture2D Texture3;
	public Texture2D Texture4;
}
