using System;
using UnityEngine;
using settings;

namespace units
{
	// Builds unit objects from their templates. OnObjectCreated hears of each object made.
	public class UnitFactory
	{
		public static Action<GameObject> OnObjectCreated;

		// Marker prefabs by modifier kind: 0 health, 1 range, 2 weapon speed.
		private static readonly string[] s_modifierMarkers =
		{
			"UI/Combat/StructureModifierHealth",
			"UI/Combat/StructureModifierRange",
			"UI/Combat/StructureModifierWeapon"
		};

		// Start-up (InitTemplates): forgets listeners of an earlier session.
		public static void Init()
		{
			OnObjectCreated = null;
		}

		// The mech's prefab under parent, at the given uniform scale, named by the mech id.
		public static GameObject createDisplayMech(MechTemplate template, GameObject parent, float scale)
		{
			GameObject mech = instantiate(template.Template, template.Id);
			mech.transform.parent = parent.transform;
			mech.transform.localPosition = Vector3.zero;
			mech.transform.localRotation = Quaternion.identity;
			mech.transform.localScale = new Vector3(scale, scale, scale);
			if (OnObjectCreated != null) OnObjectCreated(mech);
			return mech;
		}

		// A marker of a structure modifier (kind 0 health, 1 range, 2 weapon speed) above the structure.
		public static GameObject CreateStructureModifierMarker(GameObject parent, Vector3 offset, int kind)
		{
			string url = s_modifierMarkers[Mathf.Clamp(kind, 0, s_modifierMarkers.Length - 1)];
			GameObject marker = instantiate(url, "StructureModifierMarker" + kind);
			marker.transform.parent = parent.transform;
			marker.transform.localPosition = offset;
			return marker;
		}

		// An enemy unit of the template at pos, with its body (the template's health) and its brain
		// (the template's EnemyAI class) holding the template's weapon.
		public static GameObject createEnemy(EnemyTemplate template, Vector3 pos)
		{
			GameObject obj = instantiate(template.Template, template.Id);
			obj.transform.position = pos;
			obj.AddComponent<BodyModule>().setBaseHealth(template.Health);
			((EnemyAI)obj.AddComponent(template.AI)).Template = template;
			if (OnObjectCreated != null) OnObjectCreated(obj);
			return obj;
		}

		private static GameObject instantiate(string url, string name)
		{
			GameObject prefab = url == null ? null : utils.TemplateCache.getTemplate(url);
			GameObject obj = prefab != null ? (GameObject)UnityEngine.Object.Instantiate(prefab) : new GameObject();
			obj.name = name;
			return obj;
		}
	}
}
