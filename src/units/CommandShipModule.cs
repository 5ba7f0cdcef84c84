/*
 * Gives an object whose template is a CommandShipObjectTemplate a child ship model.
 * addShipToObject adds this component and sends SetTemplateName, which builds the ship from the
 * template's ShipTemplate prefab. Building replaces any earlier ship, hides listed child parts,
 * matches the layer and parents it at the object's local origin. It also tags the object's
 * Pristine and Destroyed children with the upgrade level and adds a shadow decal. Hide and Show
 * toggle only the ship instance.
 */
using settings;
using combat;
using UnityEngine;
using utils;
using Object = UnityEngine.Object;

namespace units
{
	public class CommandShipModule : MonoBehaviour
	{
		private GameObject m_ship;

		public static void addShipToObject(GameObject parent, ObjectTemplate template)
		{
			if (template is CommandShipObjectTemplate)
			{
				parent.AddComponent<CommandShipModule>();
				// SendMessage reaches this new component and any other component on the parent
				// that has a SetTemplateName method.
				parent.SendMessage("SetTemplateName", template.Id);
			}
		}

		private void SetTemplateName(string templateName)
		{
			var commandShipObjectTemplate = ObjectTemplate.Templates[templateName] as CommandShipObjectTemplate;
			createShip(commandShipObjectTemplate);
		}

		private void Start()
		{
			useGUILayout = false;
		}

		private void OnDestroy()
		{
			m_ship = null;
		}

		private void Hide()
		{
			m_ship.SetActive(false);
		}

		private void Show()
		{
			m_ship.SetActive(true);
		}

		private void createShip(CommandShipObjectTemplate commandShipObjectTemplate)
		{
			if (m_ship != null)
			{
				// Rebuilding destroys the previous instance first, so only one ship hangs under
				// the object.
				Destroy(m_ship);
			}

			var level = UpgradeMatrix.getLevel(commandShipObjectTemplate.Id);
			var template = utils.TemplateCache.getTemplate(commandShipObjectTemplate.ShipTemplate);

			m_ship = Object.Instantiate(template) as GameObject;
			// Passes the prefab's own name on to the ship's components.
			m_ship.SendMessage("SetTemplateName", template.name);

			foreach (var child in commandShipObjectTemplate.Hide)
			{
				var dir = UnityUtils.getTransform(m_ship, child);
				dir.gameObject.SetActive(false);
			}

			UnityUtils.SetLayer(m_ship, gameObject.layer);

			m_ship.transform.parent = gameObject.transform;
			// World position and rotation are set first, then the local ones, which decide the
			// final placement relative to the parent.
			m_ship.transform.position = Vector3.zero;
			m_ship.transform.localPosition = Vector3.zero;
			m_ship.transform.rotation = Quaternion.identity;
			m_ship.transform.localRotation = Quaternion.identity;
			m_ship.transform.localScale = Vector3.one;

			var pristine = UnityUtils.getTransform(gameObject, "Pristine");
			var destroyed = UnityUtils.getTransform(gameObject, "Destroyed");

			// The upgrade level goes to the parent's Pristine and Destroyed children, not to the
			// ship.
			UnityUtils.setNumber(pristine.gameObject, level);
			UnityUtils.setNumber(destroyed.gameObject, level);

			var decal = m_ship.AddComponent<DecalTemplate>();
			decal.Width = 12.0f;
			decal.Height = 12.0f;
			decal.NumAtlasTextures = 16;
			decal.TextureAtlasIndex = 12;
			decal.EndHeight = 5.0f;
			decal.Offset = 0.1f;
			decal.Material = utils.MaterialCache.getMaterial("structures:StructureShadowAtlas");
			// Toggling off and on makes Unity call OnDisable and OnEnable, so the decal's enable
			// handling runs again with the values set above.
			decal.enabled = false;
			decal.enabled = true;
		}
	}
}
