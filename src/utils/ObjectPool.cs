using System.Collections.Generic;
using UnityEngine;

namespace utils
{
	// Reuses the instances of effect prefabs: a returned instance is hidden and handed out again
	// for the same template instead of a new copy.
	public class ObjectPool
	{
		private static Dictionary<GameObject, Stack<GameObject>> s_pools = null;

		public static void Init()
		{
			s_pools = new Dictionary<GameObject, Stack<GameObject>>();
		}

		public static void Dispose()
		{
			if (s_pools != null)
			{
				foreach (Stack<GameObject> pool in s_pools.Values)
				{
					foreach (GameObject obj in pool)
					{
						if (obj != null) Object.Destroy(obj);
					}
				}
				s_pools = null;
			}
		}

		public static GameObject GetInstance(GameObject template, Vector3 position, Quaternion rotation)
		{
			if (template == null)
			{
				return null;
			}
			Stack<GameObject> pool;
			if (s_pools != null && s_pools.TryGetValue(template, out pool))
			{
				while (pool.Count > 0)
				{
					GameObject obj = pool.Pop();
					if (obj != null)
					{
						obj.transform.position = position;
						obj.transform.rotation = rotation;
						obj.SetActive(true);
						return obj;
					}
				}
			}
			return (GameObject)Object.Instantiate(template, position, rotation);
		}

		// Outside a combat scene (no pool) the instance is destroyed instead.
		public static void ReturnInstance(GameObject template, GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			if (s_pools == null || template == null)
			{
				Object.Destroy(obj);
				return;
			}
			Stack<GameObject> pool;
			if (!s_pools.TryGetValue(template, out pool))
			{
				pool = new Stack<GameObject>();
				s_pools[template] = pool;
			}
			obj.SetActive(false);
			pool.Push(obj);
		}
	}
}
