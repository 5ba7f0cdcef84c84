/*
 * Animates the tutorial progress bar on the loading screen. The constructor picks the player's
 * current node, 0 to 8, from completed tutorial steps and the tutorial index. It then marks the
 * nine grid nodes as completed, current or disabled and sets the slider's start and end values.
 * For a replay, a finished tutorial, or node 7 on meta sector 65537, it hides the bar and leaves
 * the timeout at zero. The owner calls update every frame; it moves the slider from source to dest
 * over TIMEOUT seconds of unscaled time and returns true while this runs.
 */
using UnityEngine;
using utils;

namespace loadscene
{
	public class FTUEProgress
	{
		const float TIMEOUT = 0.75f;

		UISlider m_slider;
		float m_source;
		float m_dest;
		float m_timeout;

		public FTUEProgress(bool fromReplay)
		{
			GameObject container = GameObject.Find("FTUE Progress Bar");
			
			if (fromReplay)
			{
				m_timeout = 0;
				container.SetActive(false);
				return;
			}

			world.Player player = world.Player.getPlayer(world.UserSerialization.ELocation.Home);
			
			// 0.125 is one eighth, so nodes 0 to 8 map onto slider values 0 to 1.
			float step = 0.125f;
			
			m_slider = container.GetComponent<UISlider>();
			m_timeout = TIMEOUT;

			int index = 0;
			int tutorialIndex = settings.Tutorial.currentIndex(player.InitialTargets);
			// The checks run in tutorial order, and the first unfinished step or matching tutorial
			// index picks the node.
			if (!player.TutorialData.isDone((int)settings.Tutorial.eStep.MonarchGift))
			{
				index = 0;
			}
			else if (tutorialIndex == 1)
			{
				index = 1;

				settings.TutorialLog.currentStepStartRecord("002", "Line of Sight");
			}
			else if (!player.TutorialData.isDone((int)settings.Tutorial.eStep.Firing))
			{
				index = 2;
			}
			else if (tutorialIndex == 2)
			{
				index = 3;

				settings.TutorialLog.currentStepStartRecord("005", "WEAPON_ASSIGNMENT");
			}
			else if (!player.TutorialData.isDone((int)settings.Tutorial.eStep.Battery))
			{
				index = 4;
			}
			else if (tutorialIndex == 3)
			{
				index = 5;

				settings.TutorialLog.currentStepStartRecord("007", "Final Test");
			}
			else if (!player.TutorialData.isDone((int)settings.Tutorial.eStep.CompleteAttack))
			{
				if (combat.CombatState.MetaSectorId == 65537)
				{
					index = 7;
					m_timeout = 0;
					container.SetActive(false);
					return;
				}
				else
				{
					index = 6;
				}
			}
			else if (!player.TutorialData.isDone((int)settings.Tutorial.eStep.HomeIntro))
			{
				index = 8;
			}
			else
			{
				//completed
				m_timeout = 0;
				container.SetActive(false);
				return;
			}
			
			if (m_timeout > 0)
			{
				// The slider animates from the previous node to this one, e.g. index 3 gives 0.25
				// to 0.375. Index 0 gives 0 to 0, because Max clamps index - 1 to 0.
				m_source = step * Mathf.Max(0, index - 1);
				m_dest = step * index;

				if (index == 8)
				{
					//total up sector rewards [0,3] [0.33, 0.66, 1.0]

					metaMap.MetaData metaData = metaMap.MetaData.getMetaData(world.UserSerialization.ELocation.Home);

					// For node 8, the slider goes from 0.875 to 1.0, scaled by sectors owned plus
					// one, in thirds. With 0 sectors, t is 1/3 and dest is about 0.917; with 2
					// sectors, t is 1 and dest is 1.0. Lerp clamps any t above 1.
					const float unitPerSector = 1.0f / 3;

					float sectorsOwned = metaData.totalSectorsOwned();
					sectorsOwned *= unitPerSector;
					sectorsOwned += unitPerSector;

					m_dest = Mathf.Lerp(m_source, m_dest, sectorsOwned);
				}
				
				
				Transform tGrid = UnityUtils.getTransform(container, "Grid");
				
				// This needs Grid to have at least nine children and FTUENodes to have at least
				// nine entries.
				for (int i = 0; i < 9; ++i)
				{
					Transform test = tGrid.GetChild(i);
					Transform tCompleted = UnityUtils.getTransform(test.gameObject, "Completed");
					Transform tNormal = UnityUtils.getTransform(test.gameObject, "Normal");
					Transform tDisabled = UnityUtils.getTransform(test.gameObject, "Disabled");
					Transform tSpriteIcon = UnityUtils.getTransform(test.gameObject, "Sprite Icon");
					
					tCompleted.gameObject.SetActive(i < index);
					tNormal.gameObject.SetActive(i == index);
					tDisabled.gameObject.SetActive(i > index);
					// The last node's icon is always visible, but its sprite is never replaced, as
					// the check below skips i == 8.
					tSpriteIcon.gameObject.SetActive(i <= index || (i == 8));
					
					if (i == index)
					{
						Transform tLabel = UnityUtils.getTransform(tNormal.gameObject, "Label");
						tLabel.gameObject.SetActive(true);
						NGUIUtils.setLabel(tNormal.gameObject, "Label", settings.ClientSettings.FTUENodes[i].Locale);
					}
					
					if (i <= index && i != 8)
					{
						UISprite sprite = tSpriteIcon.GetComponent<UISprite>();
						sprite.spriteName = settings.ClientSettings.FTUENodes[i].Icon;
					}
				}
				
				m_slider.value = m_source;
			}
		}

		public bool update()
		{
			if (m_timeout > 0)
			{
				float deltaTime = Time.unscaledDeltaTime;
				m_timeout -= deltaTime;
				m_timeout = Mathf.Max(0, m_timeout);
				// Example: 0.375 s into the 0.75 s timeout, t is 0.5 and the slider sits halfway
				// between source and dest.
				float t = 1 - (m_timeout / TIMEOUT);
				m_slider.value = Mathf.Lerp(m_source, m_dest, t);
				return true;
			}
			return false;
		}
	}
}
