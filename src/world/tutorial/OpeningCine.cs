using Engine;
using settings;

namespace world.tutorial
{
	// The opening cinematic of a new player's first visit to the base: the letterbox borders show
	// for SECONDS, then the post-opening-cinematic tutorial sequence runs and completes the
	// OpeningCine step when it ends (with no such sequence the step completes at once and the base
	// picks its starting layer again).
	public class OpeningCine : Layer
	{
		public const float SECONDS = 3.0f;

		private float m_elapsed = 0.0f;

		public override void init()
		{
			m_elapsed = 0.0f;
			rendering.Cinematic.Create(true, true);
		}

		public override void update(float time)
		{
			m_elapsed += time;
			if (m_elapsed < SECONDS)
			{
				return;
			}
			LayerManager.Current.removeLayer(this);
			TutorialSequences.SequenceTemplate sequence = TutorialSequences.SequenceTemplates == null ? null : TutorialSequences.getPostOpeningCinematicSequence();
			if (sequence != null)
			{
				sequence.execute((int)settings.Tutorial.EStep.OpeningCine);
			}
			else
			{
				Player.getPlayer(UserSerialization.ELocation.Home).TutorialData.complete((int)settings.Tutorial.EStep.OpeningCine, true);
				if (WorldDispatcher.instance != null && WorldDispatcher.instance.OnSetStartingLayer != null)
				{
					WorldDispatcher.instance.OnSetStartingLayer();
				}
			}
		}

		public override void deinit()
		{
			rendering.Cinematic.Close(true);
		}
	}
}
