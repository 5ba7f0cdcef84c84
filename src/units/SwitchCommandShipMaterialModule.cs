/*
 * Swaps the hull material on spawned command ship instances, found by their "(Clone)" names, for
 * the asset listed beside each name, but only when the local user is not the combat's target user.
 * Ships are searched for across the scene or, when a transform is given, among its direct
 * children. Names that are not found and materials that fail to load leave things unchanged.
 */
using System.Collections.Generic;
using combat;
using UnityEngine;
using utils;

namespace units
{
	internal class SwitchCommandShipMaterialModule : MonoBehaviour
	{
		/// <summary>
		/// Instantiated objects get Unity's "(Clone)" suffix, so these keys match spawned copies of
		/// the three prefabs.
		/// </summary>
		private static readonly Dictionary<string, string> prefabNames = new Dictionary<string, string>()
		{
			{"CommandShip01(Clone)", "structures:CommandShip/Materials/Hull_Enemy_01"},
			{"CommandShip02(Clone)", "structures:CommandShip/Materials/Hull_Enemy_04"},
			{"CommandShip03(Clone)", "structures:CommandShip/Materials/Hull_Enemy_07"}
		};

		public static void FindAndReplaceMaterialForCommandShip(Transform searchIn = null)
		{
			foreach (var entry in prefabNames)
			{
				GameObject commandShipRoot = null;
				if (searchIn == null)
				{
					// GameObject.Find only finds active objects, anywhere in the scene.
					commandShipRoot = GameObject.Find(entry.Key);
				}
				else
				{
					// Transform.Find with a plain name checks only the direct children of
					// searchIn.
					var childTransform = searchIn.Find(entry.Key);
					if (childTransform != null)
					{
						commandShipRoot = childTransform.gameObject;
					}
				}

				if (commandShipRoot != null)
				{
					ReplaceMaterialForCommandShip(commandShipRoot, entry.Key);
				}
			}
		}

		private static void ReplaceMaterialForCommandShip(GameObject commandShipRoot, string rootName)
		{
			// Guards against a name outside the table.
			if (!prefabNames.ContainsKey(rootName))
			{
				return;
			}

			var assetName = prefabNames[rootName];
			var material = ResourceLoader.Load<Material>(assetName);
			if (material != null)
			{
				UnityUtils.setMaterial(commandShipRoot, material, new string[] {"fx"});
				return;
			}
		}

		public void Start()
		{
			// Compares the combat's target user id with the local user id from net.CYTATEC.
			if (CombatState.TargetUserId == net.CYTATEC.instance.getUserId())
			{
				// Do not use target faction material in your own command ship, despite if you are on the attack or defend side
				return;
			}

			FindAndReplaceMaterialForCommandShip();
		}
	}
}
