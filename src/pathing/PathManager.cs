using UnityEngine;
using Engine;
using world;

namespace pathing
{
	// Line of sight over the world grid of the combat: Init when the combat world is created,
	// Dispose on leaving it. Points are (x, z) of the ground; cell (i, j) covers the unit square
	// centred on (i, j), as WorldGrid places its objects.
	public class PathManager
	{
		public static PathManager Instance = null;

		public static void Init()
		{
			Instance = new PathManager();
		}

		public static void Dispose()
		{
			Instance = null;
		}

		// True when no cell crossed by the segment from -> to holds a blocking object. The objects
		// of ownerId and targetId never block. structuresBlock: the structures that block movement
		// (path type 0) block; wallsBlock: walls block; wide: the line is one cell wide, so the
		// cells half a cell to each side of it count too. Without a grid nothing blocks.
		public bool LOS(Vector2 from, Vector2 to, int ownerId, int targetId, bool structuresBlock, bool wallsBlock, bool wide)
		{
			WorldGrid grid = WorldGrid.instance;
			if (grid == null || (!structuresBlock && !wallsBlock))
			{
				return true;
			}
			if (!lineClear(grid, from, to, ownerId, targetId, structuresBlock, wallsBlock))
			{
				return false;
			}
			if (wide)
			{
				Vector2 dir = to - from;
				if (dir.sqrMagnitude > 0.0f)
				{
					Vector2 side = new Vector2(-dir.y, dir.x) * (0.5f / Mathf.Sqrt(dir.sqrMagnitude));
					return lineClear(grid, from + side, to + side, ownerId, targetId, structuresBlock, wallsBlock) &&
						lineClear(grid, from - side, to - side, ownerId, targetId, structuresBlock, wallsBlock);
				}
			}
			return true;
		}

		// Walks the cells the segment crosses, in order (a grid traversal: each step enters the
		// neighbour whose border the segment meets first).
		private bool lineClear(WorldGrid grid, Vector2 from, Vector2 to, int ownerId, int targetId, bool structuresBlock, bool wallsBlock)
		{
			// Shifted by half a cell, cell (i, j) is the square [i, i + 1) x [j, j + 1).
			float x0 = from.x + 0.5f, z0 = from.y + 0.5f;
			float x1 = to.x + 0.5f, z1 = to.y + 0.5f;
			int x = Mathf.FloorToInt(x0), z = Mathf.FloorToInt(z0);
			int endX = Mathf.FloorToInt(x1), endZ = Mathf.FloorToInt(z1);
			float dx = x1 - x0, dz = z1 - z0;
			int stepX = dx > 0 ? 1 : (dx < 0 ? -1 : 0);
			int stepZ = dz > 0 ? 1 : (dz < 0 ? -1 : 0);
			float deltaX = stepX != 0 ? Mathf.Abs(1.0f / dx) : float.MaxValue;
			float deltaZ = stepZ != 0 ? Mathf.Abs(1.0f / dz) : float.MaxValue;
			float maxX = stepX > 0 ? (x + 1 - x0) * deltaX : (stepX < 0 ? (x0 - x) * deltaX : float.MaxValue);
			float maxZ = stepZ > 0 ? (z + 1 - z0) * deltaZ : (stepZ < 0 ? (z0 - z) * deltaZ : float.MaxValue);
			int steps = Mathf.Abs(endX - x) + Mathf.Abs(endZ - z);
			for (int n = 0; ; ++n)
			{
				if (blocks(grid.getAt(x, z), ownerId, targetId, structuresBlock, wallsBlock))
				{
					return false;
				}
				if (n >= steps)
				{
					return true;
				}
				if (maxX < maxZ)
				{
					x += stepX;
					maxX += deltaX;
				}
				else
				{
					z += stepZ;
					maxZ += deltaZ;
				}
			}
		}

		private bool blocks(int id, int ownerId, int targetId, bool structuresBlock, bool wallsBlock)
		{
			if (id == 0 || id == ownerId || id == targetId)
			{
				return false;
			}
			ObjectManager.Entry entry = ObjectManager.instance != null ? ObjectManager.instance.getEntry(id) : null;
			if (entry != null && entry.unitAi is EnemyWallAI)
			{
				return wallsBlock;
			}
			return structuresBlock && WorldGrid.instance.isObstruction(id);
		}
	}
}
