/*
 * Shows the menu of a home-base structure. Create opens at most one. Start reads the structure's
 * template id from its StoredDataModule and labels the name and level. It then describes the
 * upgrade to UpgradeMatrix's next template: the last-level text, the command rank still needed, or
 * the next name, cost and build time. The upgrade button closes the menu before handing the
 * structure to UpgradeManager.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;
using utils;

namespace world.ui
{
	/// <summary>
	/// The menu of a built structure of the home base: its name and level, and the upgrade to the
	/// next template of its chain with that level's cost and time (or why there is none). The back
	/// key closes it.
	/// </summary>
	public class StructureMenuController : MonoBehaviour
	{
		private const string PREFAB = "UI/Game/StructureMenu";

		private GameObject m_structure;

		public static void Create(GameObject structure)
		{
			// While a menu exists, further calls are ignored, so only one menu and its back
			// handler are active.
			if (FindObjectOfType<StructureMenuController>() != null)
			{
				return;
			}
			GameObject window = NGUIUtils.Create(PREFAB);
			window.AddComponent<StructureMenuController>().m_structure = structure;
		}

		private void Start()
		{
			string id = m_structure.GetComponent<StoredDataModule>().Template;
			ObjectTemplate template = ObjectTemplate.getTemplate(id);
			Dictionary<string, string> subs = new Dictionary<string, string> { { "name", template.Name }, { "level", UpgradeMatrix.getLevel(id).ToString() } };
			NGUIUtils.setLabel(gameObject, "Label Name", Localizer.lookup("ui", "structure_level", subs));

			string upgrade;
			ObjectTemplate next = ObjectTemplate.getTemplate(UpgradeMatrix.getNext(id));
			// getNext leading back to the same template, or to no template, both mean the chain
			// ends here.
			if (next == template || next == null)
			{
				upgrade = Localizer.lookup("ui", "structure_lastLevel");
			}
			else if (next.RequiredCommandRank > Player.getPlayer(UserSerialization.ELocation.Home).CommandRank)
			{
				upgrade = Localizer.lookup("ui", "structure_upgradeRank", Localizer.sub("rank", next.RequiredCommandRank.ToString()));
			}
			else
			{
				upgrade = Localizer.lookup("ui", "structure_upgrade", new Dictionary<string, string> {
					{ "name", next.Name }, { "cost", StoreController.costString(next.Cost) }, { "time", TimeUtils.format(next.BuildTime) } });
			}
			NGUIUtils.setLabel(gameObject, "Label Upgrade", upgrade);
			NGUIUtils.setClick(gameObject, "Button Upgrade", onUpgrade);
			NGUIUtils.setClick(gameObject, "Button Close", onClose);
			Engine.ProcessManager.setOnBack(data => onClose());
		}

		private void onUpgrade()
		{
			// The structure is held in a local because onClose destroys this menu; the upgrade
			// then runs on it.
			GameObject structure = m_structure;
			onClose();
			UpgradeManager.instance.upgrade(structure);
		}

		private void onClose()
		{
			// The default back handler goes back first, so the back key no longer calls into this
			// destroyed menu.
			Engine.ProcessManager.setOnBack(Engine.ProcessManager.DefaultOnBack);
			Destroy(gameObject);
		}
	}
}
