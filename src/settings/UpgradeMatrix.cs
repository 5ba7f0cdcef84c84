/*
 * Holds the ids that each template id upgrades to and walks these links as chains. Parents, roots
 * and leaf flags are found by scanning every matrix for the id in UpgradesTo. Next and final
 * follow an id's own matrix forward and expect a single choice. Results are kept in static caches
 * that PreInit creates and Init does not clear, so PreInit must run before any cached lookup and
 * Init before any lookup at all.
 */
using System;
using System.Collections.Generic;
using utils;
using world;

namespace settings
{
	public class UpgradeMatrix : SettingsReader
	{
		public static Dictionary<string, UpgradeMatrix> UpgradeMatrices;
		public string[] UpgradesTo;

		private static Dictionary<string, string> CachedRoots;
		private static Dictionary<string, string> CachedFinals;
		private static Dictionary<string, string> CachedParents;
		private static Dictionary<string, bool> CachedLeafs;

		public UpgradeMatrix() {}

		public static void PreInit()
		{
			CachedRoots = new Dictionary<string, string>(64);
			CachedFinals = new Dictionary<string, string>(64);
			CachedParents = new Dictionary<string, string>(64);
			CachedLeafs = new Dictionary<string, bool>(64);
		}
		
		public static void Init( Dictionary<string, object> config )
		{
			if (!config.ContainsKey("upgradeMatrix"))
			{
				Logger.Crash("config does not contain upgradeMatrix data");
			}
			Dictionary<string, object> matrices = (Dictionary<string, object>)config["upgradeMatrix"];
			UpgradeMatrices = new Dictionary<string, UpgradeMatrix>(matrices.Count);
			foreach (KeyValuePair<string, object> matrix in matrices)
			{
				Dictionary<string, object> matrixData = (Dictionary<string, object>)matrix.Value;
				UpgradeMatrix um = new UpgradeMatrix();
				um.UpgradesTo = getPossibleStringArray( matrixData, "UpgradesTo" );
				UpgradeMatrices[matrix.Key] = um;
			}
		}

		/// <summary>
		/// Recurses from parent to parent without caching and returns the template that has no
		/// parent; if A upgrades to B and B to C, then C gives A.
		/// </summary>
		public static ObjectTemplate templateRoot( ObjectTemplate template )
		{
			foreach (KeyValuePair<string, UpgradeMatrix> matrix in UpgradeMatrices)
			{
				if (contains(matrix.Value.UpgradesTo, template.Id))
				{
					return templateRoot(ObjectTemplate.Templates[matrix.Key]);
				}
			}
			return template;
		}

		/// <summary>
		/// True when the id appears in some UpgradesTo list, that is, when it has a parent; the
		/// result is cached per id.
		/// </summary>
		public static bool upgradeLeaf(ObjectTemplate template)
		{
			if (!CachedLeafs.ContainsKey(template.Id))
			{
				CachedLeafs[template.Id] = false;
				foreach (KeyValuePair<string, UpgradeMatrix> matrix in UpgradeMatrices)
				{
					if (contains(matrix.Value.UpgradesTo, template.Id))
					{
						CachedLeafs[template.Id] = true;
						break;
					}
				}
			}
			return CachedLeafs[template.Id];
		}

		/// <summary>
		/// True when test is a strict ancestor of id. With A→B→C, isParent("C","A") checks B, then
		/// recurses from B and finds A. A root returns false because its parent is itself.
		/// </summary>
		public static bool isParent( string id, string test )
		{
			string parent = getParent(id);
			if (parent != id)
			{
				if (parent == test)
				{
					return true;
				}
				return isParent(parent, test);
			}
			return false;
		}
		
		/// <summary>
		/// An id that no matrix points to is its own root; the recursion caches the result for
		/// every id it passes through.
		/// </summary>
		public static string getRoot( string id )
		{
			if (CachedRoots.ContainsKey(id))
			{
				return CachedRoots[id];
			}
			foreach (KeyValuePair<string, UpgradeMatrix> matrix in UpgradeMatrices)
            {
				if (contains(matrix.Value.UpgradesTo, id))
				{
					string n = getRoot(matrix.Key);
					CachedRoots[id] = n;
					return n;
				}
			}
			CachedRoots[id] = id;
			return id;
		}
		
		/// <summary>
		/// Overrides the cached root, and getRoot returns it until PreInit recreates the cache.
		/// </summary>
		public static void setRoot( string id, string root )
		{
			CachedRoots[id] = root;
		}

		// this will check the ROOT units, which makes this work with branches
		public static bool isEqualOrAfter(string id, string compare)
		{
			if (id == compare)
                return true;

			if (getRoot(id) == getRoot(compare))
            {
                // With A→B→C, isEqualOrAfter("C","B") compares level 3 with level 2 and returns
                // true.
                int il = getLevel(id);
                int cl = getLevel(compare);
                return (il >= cl);
            }

            return false;
        }

        /// <summary>
        /// Follows the single upgrade path to its end; with A→B→C, getFinal("A") returns C and
        /// caches it for A and B.
        /// </summary>
        public static string getFinal(string id)
		{
			if (CachedFinals.ContainsKey(id))
			{
				return CachedFinals[id];
			}
			UpgradeMatrix matrix = getMatrix( id );
			if (matrix != null)
			{
				if (matrix.UpgradesTo.Length == 1)
				{
					string n = getFinal(matrix.UpgradesTo[0]);
					CachedFinals[id] = n;
					return n;
				}
				else
				{
					Logger.Crash("too many choices for getting final template for " + id);
				}
			}
			CachedFinals[id] = id;
			return id;
		}

		/// <summary>
		/// Returning id itself when there is no matrix is how the loops below detect the end of a
		/// chain.
		/// </summary>
		public static string getNext(string id)
		{
			UpgradeMatrix matrix = getMatrix( id );
			if (matrix != null)
			{
				if (matrix.UpgradesTo.Length == 1)
				{
					return matrix.UpgradesTo[0];
				}
				else
				{
					Logger.Crash("too many choices for getting next template for " + id);
				}
			}
			return id;
		}
		
		/// <summary>
		/// Defaults to the id itself; if several matrices list the id, the first in enumeration
		/// order wins.
		/// </summary>
		public static string getParent(string id)
		{
			if (!CachedParents.ContainsKey(id))
			{
				// default to self
				CachedParents[id] = id;
				foreach (KeyValuePair<string, UpgradeMatrix> matrix in UpgradeMatrices)
				{
					if (contains(matrix.Value.UpgradesTo, id))
					{
						CachedParents[id] = matrix.Key;
						break;
					}
				}
			}
			return CachedParents[id];
		}

		/// <summary>
		/// Counts how many templates along the chain from the root the player qualifies for,
		/// stopping at the first unmet requirement or at the end of the chain. If A, B and C need
		/// ranks 1, 5 and 10 and commandRank is 6, A and B count and C stops the loop, giving 2. A
		/// nonzero RequiredCommandRank is checked first; otherwise RequiredCommandShipLevel is
		/// used.
		/// </summary>
		public static int maxLevel(int commandRank, int maxCommandShipLevel, string id)
		{
			string iter = getRoot(id);
			int idLvl = 0;
			while (iter != null)
			{
				ObjectTemplate template = ObjectTemplate.Templates[iter];
				if (template.RequiredCommandRank != 0)
				{
					if (commandRank >= template.RequiredCommandRank)
					{
						idLvl++;
						string old = iter;
						iter = UpgradeMatrix.getNext(iter);
						if (old == iter)
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
				else if (template.RequiredCommandShipLevel != 0)
				{
					if (maxCommandShipLevel >= template.RequiredCommandShipLevel)
					{
						idLvl++;
						string old = iter;
						iter = UpgradeMatrix.getNext(iter);
						if (old == iter)
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
				else
				{
					Logger.Bomb("unhandled type " + iter);
				}
			}
			return idLvl;
		}

		public static int getLevel(string id)
		{
			// The root is level 1 and each getNext step adds one, so with A→B→C, C is level 3.
			int level = 1;
			string iter = getRoot(id);
			while (iter != null)
			{
				if (iter == id)
					break;
				iter = getNext(iter);
				level++;
				// Ends the walk when id is never reached, because getNext keeps returning the
				// chain's last id.
				if (level > 100)
				{
					Logger.Crash("UpgradeMatrix getLevel failed for " + id);
					break;
				}
			}
			return level;
		}

		static UpgradeMatrix getMatrix(string id)
		{
			if (UpgradeMatrices.ContainsKey( id ))
			{
				return UpgradeMatrices[id];
			}
			return null;
		}
		
		/// <summary>
		/// Walks from root towards its final template while the inventory holds the next one, and
		/// returns the last one held; the root itself is returned even if absent. With W1→W2→W3,
		/// holding W2 but not W3 gives W2.
		/// </summary>
		public static string getWallTemplate( string root, Dictionary<string, object> inventory )
		{
			// find the root final
			string final = UpgradeMatrix.getFinal(root);
			// if the root is final, return the root
			string prev = root;
			// otherwise, this is the fun part, we go in search for the 2nd most potent template that we HAVE
			while (final != prev)
			{
				// get the next item
				string next = UpgradeMatrix.getNext(prev);
				// if we don't have the template, return the previous
				if (!inventory.ContainsKey( next ))
				{
					break;
				}
				prev = next;
			}
			// return the last one we had
			return prev;
		}

		static bool contains(string [] array, string str)
		{
			foreach (string s in array)
			{
				if (s == str)
				{
					return true;
				}
			}
			return false;
		}
	}
}
