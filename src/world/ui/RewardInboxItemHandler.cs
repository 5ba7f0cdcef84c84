/*
 * Shows a merit reward row. It switches the row to the reward rung and fills in the name,
 * description and reward value from the given template, plus how many times the home player holds
 * that reward.
 */
using Engine;
using utils;

using UI;

namespace world.ui
{
	public class RewardInboxItemHandler : InboxItemHandler
	{
		private settings.MeritTemplate m_template;

		public RewardInboxItemHandler(object messageData, settings.MeritTemplate template)
			: base(messageData)
		{
			m_template = template;
		}
		
		public override void updateData(UnityEngine.Transform container)
		{
			base.updateData(container);
			
			showChildsByTopic(InboxTopic.Reward);

			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Name", m_template.Locale);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Desc", m_template.Desc);
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label PlayerName", m_template.Reward.ToString());
			// The count is looked up by the template id converted to text.
			NGUIUtils.setLabel(m_activeTransform.gameObject, "Label Count", player.Rewards.count(m_template.Id.ToString()).ToString());
		}
	}
}
