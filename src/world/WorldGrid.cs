using System.Collections.Generic;
using UnityEngine;
using settings;

namespace world
{
    // The base's ground as a square grid of cells, one unit each: a cell holds the instance id of
    // the object standing on it (0 when free) and the id of the spawn zone it belongs to. Init on
    // entering the world or combat scene, Dispose on leaving. The cells taken show in the
    // terrain's construction mask (TerrainGridTexture).
    public class WorldGrid
    {
        public const int SIZE = 95;

        public delegate void onUpdated();

        public static WorldGrid instance = null;

        public onUpdated OnUpdated;
        // Set while a battle ends: the objects then torn down leave the grid as it is.
        public bool Disposing = false;

        private int[,] m_cells = new int[SIZE, SIZE];
        private int[,] m_spawns = new int[SIZE, SIZE];
        private Dictionary<int, int> m_pathTypes = new Dictionary<int, int>();

        public static void Init()
        {
            instance = new WorldGrid();
        }

        public static void Dispose()
        {
            instance = null;
        }

        public Vector2 Size
        {
            get { return new Vector2(SIZE, SIZE); }
        }

        public int getAt(int x, int z)
        {
            return inside(x, z) ? m_cells[x, z] : 0;
        }

        public int spawnAt(int x, int z)
        {
            return inside(x, z) ? m_spawns[x, z] : 0;
        }

        // Objects with path type 0 block movement and blink; the others (walls painted as open,
        // decorations) can be crossed.
        public bool isObstruction(int id)
        {
            int pathType;
            return m_pathTypes.TryGetValue(id, out pathType) && pathType == 0;
        }

        // The square of size cells centred on (x, z); an odd size centres on the cell itself.
        public bool validForBuild(int id, ObjectTemplate template, int x, int z, Quaternion rotation, int size)
        {
            int start = size / 2;
            for (int j = z - start; j < z - start + size; ++j)
            {
                for (int i = x - start; i < x - start + size; ++i)
                {
                    if (!inside(i, j)) return false;
                    int occupant = m_cells[i, j];
                    if (occupant != 0 && occupant != id) return false;
                }
            }
            return true;
        }

        public void Register(int id, int x, int z, int size, int pathType)
        {
            fill(x, z, size, 0, id);
            m_pathTypes[id] = pathType;
            if (rendering.TerrainGridTexture.Instance != null) rendering.TerrainGridTexture.Instance.setCells(x, z, size, true);
            if (OnUpdated != null) OnUpdated();
        }

        public void Unregister(int id, int x, int z, int size, int pathType)
        {
            if (Disposing) return;
            fill(x, z, size, id, 0);
            m_pathTypes.Remove(id);
            if (rendering.TerrainGridTexture.Instance != null) rendering.TerrainGridTexture.Instance.setCells(x, z, size, false);
            if (OnUpdated != null) OnUpdated();
        }

        // The cell nearest to target that a unit of ownerId may stand on: free, its own, or any
        // cell when the unit hovers. A large unit needs the 2x2 square from the cell. Searches
        // rings of growing radius (beyond padding) and keeps the target when nothing is free.
        public Vector3 getClearPos(Vector3 from, Vector3 target, int ownerId, int padding, bool hover, bool ignoreSpawns, bool large)
        {
            if (hover) return target;
            int size = large ? 2 : 1;
            int tx = Mathf.RoundToInt(target.x);
            int tz = Mathf.RoundToInt(target.z);
            for (int radius = padding; radius < SIZE; ++radius)
            {
                bool found = false;
                float best = float.MaxValue;
                Vector3 bestPos = target;
                for (int j = tz - radius; j <= tz + radius; ++j)
                {
                    for (int i = tx - radius; i <= tx + radius; ++i)
                    {
                        if (Mathf.Abs(i - tx) != radius && Mathf.Abs(j - tz) != radius) continue;
                        if (!clear(i, j, size, ownerId)) continue;
                        Vector3 pos = (radius == 0) ? target : new Vector3(i, target.y, j);
                        float dist = (pos - from).sqrMagnitude;
                        if (dist < best)
                        {
                            best = dist;
                            bestPos = pos;
                            found = true;
                        }
                    }
                }
                if (found) return bestPos;
            }
            return target;
        }

        private bool clear(int x, int z, int size, int ownerId)
        {
            for (int j = z; j < z + size; ++j)
            {
                for (int i = x; i < x + size; ++i)
                {
                    if (!inside(i, j)) return false;
                    int occupant = m_cells[i, j];
                    if (occupant != 0 && occupant != ownerId && isObstruction(occupant)) return false;
                }
            }
            return true;
        }

        private void fill(int x, int z, int size, int from, int to)
        {
            int start = size / 2;
            for (int j = z - start; j < z - start + size; ++j)
            {
                for (int i = x - start; i < x - start + size; ++i)
                {
                    if (inside(i, j) && (from == 0 || m_cells[i, j] == from)) m_cells[i, j] = to;
                }
            }
        }

        private static bool inside(int x, int z)
        {
            return x >= 0 && x < SIZE && z >= 0 && z < SIZE;
        }
    }
}
