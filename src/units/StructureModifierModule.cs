/*
 * Announces a structure's state to OnStructureModifier listeners, StaticAI among them. It sends
 * NONE at Start. On the Killed message from BodyModule's death sequence it sends DEAD, or
 * HEALTH_MOD_DEAD when the structure's template gives a nonzero health addition.
 */
using Engine;
using combat;
using UnityEngine;
using settings;

namespace units
{
	public class StructureModifierModule : MonoBehaviour
	{
		public const int NONE = 0;
		public const int DEAD = 1;
		public const int HEALTH_MOD_DEAD = 2;

		private void Start()
		{
			useGUILayout = false;
			updateModifier(false);
		}

		public void Killed()
		{
			updateModifier(true);
		}

		private void updateModifier(bool onDeath)
		{
			if (CombatDispatcher.instance.OnStructureModifier != null)
			{
				// Without a death this stays 0, the NONE value.
				int status = 0;
				if (onDeath)
				{
					status = DEAD;

					
					var store = ObjectManager.instance.getStore(gameObject.GetInstanceID());
					// An id missing from the template table leaves the status at DEAD.
					if (ObjectTemplate.Templates.ContainsKey(store.unitAi.Template.Id))
					{
						var objTemplate = ObjectTemplate.Templates[store.unitAi.Template.Id];
						var hpAddition = StructureModifiers.getHealthAddition(objTemplate);

						if (hpAddition != 0.0f)
						{
							status = HEALTH_MOD_DEAD;
						}
					}
				}

				CombatDispatcher.instance.OnStructureModifier(status);
			}
		}
	}
}
