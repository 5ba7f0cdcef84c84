using System.Collections.Generic;
using UnityEngine;

namespace world
{
    // The walls of the world of one location, read from the world blob's "walls" list
    // ([{"x", "y", "template", "destroyed"}]): each wall is one grid cell, of a wall template, and
    // may be destroyed (a battle breaks walls; a broken wall stays in place until rebuilt).
    public class WallManager
    {
        private class Wall
        {
            public string Type;
            public bool Destroyed;
        }

        public static WallManager Instance = null;

        private Dictionary<int, Wall> m_walls = new Dictionary<int, Wall>();

        public static void Init(UserSerialization.ELocation location)
        {
            Instance = new WallManager();
            Instance.load(UserSerialization.GetWorldBlob(location) as Dictionary<string, object>);
        }

        public static void Dispose()
        {
            Instance = null;
        }

        private void load(Dictionary<string, object> blob)
        {
            if (blob == null || !blob.ContainsKey("walls")) return;
            foreach (object entry in (List<object>)blob["walls"])
            {
                Dictionary<string, object> data = (Dictionary<string, object>)entry;
                Wall wall = new Wall();
                wall.Type = (string)data["template"];
                wall.Destroyed = data.ContainsKey("destroyed") && (bool)data["destroyed"];
                m_walls[key(System.Convert.ToInt32(data["x"]), System.Convert.ToInt32(data["y"]))] = wall;
            }
        }

        // The walls of the given template, or all of them for null; broken walls count too.
        public int countWalls(string type)
        {
            int count = 0;
            foreach (Wall wall in m_walls.Values)
            {
                if (type == null || wall.Type == type) ++count;
            }
            return count;
        }

        // The standing walls, at the centre of their cells on the ground.
        public List<Vector3> GetAllWallPositions()
        {
            List<Vector3> positions = new List<Vector3>();
            foreach (KeyValuePair<int, Wall> entry in m_walls)
            {
                if (!entry.Value.Destroyed) positions.Add(new Vector3(entry.Key / WorldGrid.SIZE, 0f, entry.Key % WorldGrid.SIZE));
            }
            return positions;
        }

        public bool wallExists(int x, int z, ref string type)
        {
            Wall wall;
            if (!m_walls.TryGetValue(key(x, z), out wall)) return false;
            type = wall.Type;
            return true;
        }

        public bool isDestroyed(int x, int z)
        {
            Wall wall;
            return m_walls.TryGetValue(key(x, z), out wall) && wall.Destroyed;
        }

        // Breaks the wall at (x, z). record keeps it as broken (a wall killed in a replay is not);
        // notify tells the grid's listeners that the paths changed.
        public void destroyWall(int x, int z, string type, bool record, bool notify)
        {
            Wall wall;
            if (!m_walls.TryGetValue(key(x, z), out wall) || wall.Type != type) return;
            if (record) wall.Destroyed = true;
            if (notify && WorldGrid.instance != null && WorldGrid.instance.OnUpdated != null)
            {
                WorldGrid.instance.OnUpdated();
            }
        }

        public void removeWall(int x, int z, string type)
        {
            Wall wall;
            if (m_walls.TryGetValue(key(x, z), out wall) && wall.Type == type)
            {
                m_walls.Remove(key(x, z));
            }
        }

        private static int key(int x, int z)
        {
            return x * WorldGrid.SIZE + z;
        }
    }
}
