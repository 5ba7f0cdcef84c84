/*
 * Builds a terrain mesh from a template whose value texture stores a terrain type in red and a
 * height in green for each cell. Each grid cell becomes a quad, and the types of its four corner
 * cells form a key. Each distinct key gets one 64×64 blend of the source textures, written into
 * the next free slot of a 2048×2048 atlas and shared by every cell with that key. Initialize must
 * run before Create, and Create adds fixed keys to the texture dictionary, so calling it again
 * without Initialize throws on the duplicate keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class AtlasCellInfo
{
	/// <summary>
	/// UV holds (uMin, vMin, uMax, vMax) in atlas space, and Position is the slot's corner in
	/// texels.
	/// </summary>
	public Vector4 UV;
	public Point Position;
	
	public AtlasCellInfo(float x, float y)
	{
		InitializeUV(x, y);
		Position = new Point(x, y);
	}
	
	public AtlasCellInfo(Point position)
	{
		InitializeUV(position.X, position.Y);
		Position = position;
	}
	
	private void InitializeUV(float x, float y)
	{
		// Insets each side by one texel so sampling stays inside the slot; for example, the slot
		// at x 64 maps to u 65/2048 through 127/2048.
		float offset = 1f / 2048f;
		UV = new Vector4((x / 2048f) + offset, (y / 2048f) + offset, ((x + 64f) / 2048f) - offset, ((y + 64f) / 2048f) - offset);
	}
}

public static class TerrainAtlasManager
{
	/// <summary>
	/// Each cell spans 0.1 world units, and each atlas slot spans 64 texels, so the atlas holds 32
	/// × 32 slots.
	/// </summary>
	public const float CELL_SIZE = 0.1f;
	public const int TEXELS_PER_CELL = 64;
	public const int ATLAS_SIZE = 2048;
	public const int UV_PADDING = 1;
	
	private static int[,] m_atlasValues;
	private static float[,] m_atlasHeights;
	private static int m_width;
	private static int m_height;
	
	public static Texture2D AtlasTexture;
	private static Dictionary<int, Color[]> m_textureColors;
	/// <summary>
	/// Corner offsets in key order: (x,y), (x+1,y), (x,y+1), (x+1,y+1).
	/// </summary>
	private static Point[] m_offsets = new Point[]
	{
		new Point(0,0),
		new Point(1,0),
		new Point(0,1),
		new Point(1,1)
	};
	
	private static Dictionary<string, AtlasCellInfo> m_atlasDictionaryString;
	
	public static void Initialize()
	{
		AtlasTexture = new Texture2D(ATLAS_SIZE, ATLAS_SIZE, TextureFormat.ARGB32, true);
		m_textureColors = new Dictionary<int, Color[]>(4);
		m_atlasDictionaryString = new Dictionary<string, AtlasCellInfo>();
	}
	
	public static Mesh Create(TerrainAtlasTemplate template)
	{
		m_width = template.AtlasValues.width;
		m_height = template.AtlasValues.height;
		int cellCount = m_width * m_height;
		
		m_textureColors.Add(0, template.Texture1.GetPixels(0, 0, TEXELS_PER_CELL, TEXELS_PER_CELL, 0));
		m_textureColors.Add(1, template.Texture2.GetPixels(0, 0, TEXELS_PER_CELL, TEXELS_PER_CELL, 0));
		m_textureColors.Add(2, template.Texture3.GetPixels(0, 0, TEXELS_PER_CELL, TEXELS_PER_CELL, 0));
		m_textureColors.Add(3, template.Texture4.GetPixels(0, 0, TEXELS_PER_CELL, TEXELS_PER_CELL, 0));
		
		m_atlasValues = new int[m_width, m_height];
		m_atlasHeights = new float[m_width, m_height];
		
		Vector3[] verts = new Vector3[cellCount * 4];
		Vector2[] uv = new Vector2[cellCount * 4];
		int[] tris = new int[cellCount * 6];
		
		for (int y = 0; y < m_height; ++y) {
			for (int x = 0; x < m_width; ++x) {
				Color color = template.AtlasValues.GetPixel(x, y);
				// Red in 0–1 becomes 0–255 and is then integer-divided by 10; for example, r = 0.1
				// gives 25, which gives 2. Only the values 0–3 have textures in m_textureColors.
				m_atlasValues[x, y] = (int)(color.r * 255f) / 10;
				m_atlasHeights[x, y] = color.g;
			}
		}
		
		int vertCounter = 0;
		int triCounter = 0;
		
		for (int y = 0; y < m_height; ++y) {
			// Both axes are mirrored; for example, with width 10, x = 0 gives invertedX 10, so the
			// quad spans world x 1.0 to 1.1.
			int invertedY = m_height - y;
			
			for (int x = 0; x < m_width; ++x) {
				AtlasCellInfo c = GetAtlasCellInfo(x, y);
				int invertedX = m_width - x;

				Vector2 bl = new Vector2((float)(x + 1) / (float)template.AtlasValues.width, (float)y / (float)template.AtlasValues.height);
				Vector2 br = new Vector2((float)x / (float)template.AtlasValues.width, (float)y / (float)template.AtlasValues.height);
				Vector2 tr = new Vector2((float)x / (float)template.AtlasValues.width, (float)(y + 1) / (float)template.AtlasValues.height);
				Vector2 tl = new Vector2((float)(x + 1) / (float)template.AtlasValues.width, (float)(y + 1) / (float)template.AtlasValues.height);
				
				// GetPixelBilinear takes 0–1 coordinates, so the grid positions are divided by the
				// texture size; the green channel is used directly as the vertex height.
				float blh = template.AtlasValues.GetPixelBilinear(bl.x, bl.y).g;
				float brh = template.AtlasValues.GetPixelBilinear(br.x, br.y).g;
				float trh = template.AtlasValues.GetPixelBilinear(tr.x, tr.y).g;
				float tlh = template.AtlasValues.GetPixelBilinear(tl.x, tl.y).g;
				
				verts[vertCounter] = new Vector3(invertedX * CELL_SIZE, blh, (invertedY + 1f) * CELL_SIZE);
				verts[vertCounter + 1] = new Vector3((invertedX + 1f) * CELL_SIZE, brh, (invertedY + 1f) * CELL_SIZE);
				verts[vertCounter + 2] = new Vector3((invertedX + 1f) * CELL_SIZE, trh, invertedY * CELL_SIZE);
				verts[vertCounter + 3] = new Vector3(invertedX * CELL_SIZE, tlh, invertedY * CELL_SIZE);
				
				uv[vertCounter] = new Vector2(c.UV.x, c.UV.y);
				uv[vertCounter + 1] = new Vector2(c.UV.z, c.UV.y);
				uv[vertCounter + 2] = new Vector2(c.UV.z, c.UV.w);
				uv[vertCounter + 3] = new Vector2(c.UV.x, c.UV.w);
				
				// Two triangles per quad, 0-1-2 and 2-3-0, share the diagonal between vertices 0
				// and 2.
				tris[triCounter++] = vertCounter;
				tris[triCounter++] = vertCounter + 1;
				tris[triCounter++] = vertCounter + 2;
				
				tris[triCounter++] = vertCounter + 2;
				tris[triCounter++] = vertCounter + 3;
				tris[triCounter++] = vertCounter;
				
				vertCounter += 4;
			}
		}
		
		// Uploads every SetPixels write once, at the end, and rebuilds the mipmaps.
		AtlasTexture.Apply(true);
		
		return new Mesh()
		{
			vertices = verts,
			uv = uv,
			triangles = tris
		};
	}
	
	private static string CalculateAtlasKeyString(int x, int y)
	{
		Point keyVert = new Point(x, y);
		
		string key = string.Empty;
		
		foreach (Point offset in m_offsets) {
			Point p = offset + keyVert;
			p.X = Mathf.Clamp(p.X, 0, m_width - 1);
			p.Y = Mathf.Clamp(p.Y, 0, m_height - 1);
			int val = m_atlasValues[p.X, p.Y];
			// Appends each corner value as text; for example, values 0, 1, 1 and 2 give "0112".
			// Edge cells clamp to the last row or column and repeat those values.
			key += val;
		}
		
		return key;
	}
	
	private static int GetIndexFromKeyString(string key, int cellIndex)
	{
		// Reads a single character, so it yields the corner value only while every value is one
		// digit.
		string l = key.Substring(cellIndex, 1);
		return int.Parse(l);
	}
	
	private static AtlasCellInfo GetAtlasCellInfo(int x, int y)
	{
		string key = CalculateAtlasKeyString(x, y);
		
		if (!m_atlasDictionaryString.ContainsKey(key)) {
			GenerateAtlasCellBilinear(x, y, key);
		}
		return m_atlasDictionaryString[key];
	}
	
	private static void GenerateAtlasCellBilinear(int cellX, int cellY, string key)
	{
		Color[] c = new Color[64 * 64];
		// Cells on the last row or column reuse their own value for the missing neighbour.
		int nextX = Mathf.Min(cellX + 1, m_width - 1);
		int nextY = Mathf.Min(cellY + 1, m_height - 1);
		
		int blv = m_atlasValues[cellX, nextY];
		Color[] bl = m_textureColors[blv];
		
		int brv = m_atlasValues[nextX, nextY];
		Color[] br = m_textureColors[brv];
		
		int tlv = m_atlasValues[cellX, cellY];
		Color[] tl = m_textureColors[tlv];
		
		int trv = m_atlasValues[nextX, cellY];
		Color[] tr = m_textureColors[trv];

		int counter = 0;

		for (int y = 0; y < TEXELS_PER_CELL; ++y) {
			float yRatio = (float)y / (float)TEXELS_PER_CELL;
			
			for (int x = 0; x < TEXELS_PER_CELL; ++x) {
				float xRatio = (float)x / (float)TEXELS_PER_CELL;

				// Texel (0,0) takes tr's colour outright; the weight shifts toward bl as x and y
				// approach 63/64, and every source is sampled at the same texel index.
				Color tlr = bl[counter] * xRatio;
				tlr += br[counter] * (1f - xRatio);
				
				Color tbr = tl[counter] * xRatio;
				tbr += tr[counter] * (1f - xRatio);
				
				Color final = tlr * yRatio;
				final += tbr * (1f - yRatio);
				
				c[counter] = final;
				
				++counter;
			}
		}
		
		// The slot is picked from the dictionary count before the Add, so the nth new key gets
		// slot n.
		Point p = GetNextAvailableAtlasCell();
		AtlasCellInfo info = new AtlasCellInfo(p);

		m_atlasDictionaryString.Add(key, info);
		AtlasTexture.SetPixels(p.X, p.Y, TEXELS_PER_CELL, TEXELS_PER_CELL, c, 0);
	}
	
	private static Point GetNextAvailableAtlasCell()
	{
		// Fills 32 slots per row from left to right; for example, a count of 32 gives the slot at
		// texel (0, 64).
		int cellCount = m_atlasDictionaryString.Count;
		int dim = 32;
		int rx = cellCount % dim;
		int ry = cellCount / dim;
		
		return new Point(rx * TEXELS_PER_CELL, ry * TEXELS_PER_CELL);
	}
	
	private static Mesh CreateTerrainMesh()
	{
		return null;
	}
}
