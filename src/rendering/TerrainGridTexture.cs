/*
 * Keeps a 128 by 128 mask of marked cells and writes it into a texture loaded from resources.
 * Callers run Init once to create the shared Instance, then call either setCells overload to mark
 * or clear cells, and each call redraws the whole texture, filling lone empty gaps between marked
 * cells. Dispose drops the arrays and the Instance, so setCells must not be called after it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rendering
{
    public class TerrainGridTexture
    {
        // This isn't doing a good job of antialiasing, but it isn't supposed to
        // since we don't use filtering on the texture.

        #region Public Methods
        public static TerrainGridTexture Instance = null;

        public static void Init()
        {
            Instance = new TerrainGridTexture();
        }
        
        public static void Dispose()
        {
            Instance.dispose();
            Instance = null;
        }

        public void setCells(List<Vector3> cells, bool add)
        {
            foreach(Vector3 pos in cells)
            {
                int x = (int)pos.x;
                int y = (int)pos.z;
                // World x maps to the texture column and world z to the row; both must lie in
                // 0..127 or the index falls outside the arrays.
                int idx = y * TEXTURE_SIZE + x;
                m_textureColors[idx] = (add == true) ? Color.white : Color.black;
                // updateTexture decides gap filling from this value array, not from the colours.
                m_textureValues[idx] = (add == true) ? 1.0f : 0.0f;
            }
            updateTexture();
        }

        public void setCells(int xPos, int zPos, int size, bool add)
        {
            // Marks a size-by-size square centred on the middle of cell (xPos, zPos). For xPos 10
            // and size 3 the half size is 1.5, x runs 9.0, 10.0 and 11.0, and cells 9 to 11 are
            // set; for size 2, x runs 9.5 and 10.5, setting cells 9 and 10.
            float halfsize = size;
            halfsize *= 0.5f;
            for (float x = xPos + 0.5f - halfsize; x < xPos + 0.5f + halfsize; x+=1.0f)
            {
                for (float y = zPos + 0.5f - halfsize; y < zPos + 0.5f + halfsize; y += 1.0f)
                {
                    int nx = (int)x;
                    int ny = (int)y;
                    int idx = ny * TEXTURE_SIZE + nx;
                    m_textureColors[idx] = (add == true) ? Color.white : Color.black;
                    m_textureValues[idx] = (add == true) ? 1.0f : 0.0f;
                }
            }
            updateTexture();                        
        }

        #endregion
        #region Private Methods
        private void updateTexture()
        {
            // Gap filling writes only to the scratch copy, so stored colours and values keep just
            // the cells callers set, and a filled gap never counts as set when its neighbours are
            // tested.
            m_textureColors.CopyTo(m_scratchColors, 0);
            
            // Skipping the outer ring of cells keeps every neighbour index inside the array.
            for (int y = 1; y < TEXTURE_SIZE - 1; y++)
            {
                for (int x = 1; x < TEXTURE_SIZE - 1; x++)
                {
                    int idx = y * TEXTURE_SIZE + x;
                    if (m_textureValues[idx] == 0.0f)
                    {
                        // An empty cell with set cells on both its left and right, or both above
                        // and below, is drawn white; for example, in a row where cells 4 and 6 are
                        // set, cell 5 is filled.
                        if ((m_textureValues[idx - 1] == 1.0f && m_textureValues[idx + 1] == 1.0f) ||
                            (m_textureValues[idx - TEXTURE_SIZE] == 1.0f && m_textureValues[idx + TEXTURE_SIZE] == 1.0f))
                        {
                            m_scratchColors[idx] = Color.white;
                        }
                        else if (m_textureValues[idx - TEXTURE_SIZE - 1] == 1.0f && m_textureValues[idx - TEXTURE_SIZE + 1] == 1.0f &&
                                 m_textureValues[idx + TEXTURE_SIZE - 1] == 1.0f && m_textureValues[idx + TEXTURE_SIZE + 1] == 1.0f)
                        {
                            m_scratchColors[idx] = Color.white;
                        }
                    }
                }
            }
            
            m_texture.SetPixels(m_scratchColors);
            m_texture.Apply();
        }

        private TerrainGridTexture()
        {
            Instance = this;
            m_texture = Resources.Load<Texture2D>("World/ConstructionMask");

            int count = TEXTURE_SIZE * TEXTURE_SIZE;

            m_textureColors = new Color[count];
            m_scratchColors = new Color[count];
            m_textureValues = new float[count];
            for (int i = 0; i < count; i++)
            {
                m_textureColors[i] = Color.black;
                m_textureValues[i] = 0.0f;
            }

            m_texture.SetPixels(m_textureColors);
        }

        private void dispose()
        {
            m_texture = null;
            m_textureColors = null;
            m_textureValues = null;
        }
        #endregion

        #region private members

        private const int TEXTURE_SIZE = 128;
        private Texture2D m_texture;
        private Color[] m_textureColors;
        private Color[] m_scratchColors;
        private float[] m_textureValues;
        #endregion
    };
}
