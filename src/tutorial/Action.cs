using System;
using System.Collections.Generic;
using UI;
using UI.Bubbles;
using utils;
using settings;
using UnityEngine;
using world;
using world.ui.mechbay;
using net;
using combat;
using Platform;
using metaMap;

namespace tutorial
{
	public class Action
	{
		protected Dictionary<string, object> m_data;
		private TutorialSequences.SequenceTemplate m_subTemplate = null;
		/// <summary>
		/// Every subclass must keep this single-dictionary constructor, because sequences create
		/// actions by reflection.
		/// </summary>
		public Action( Dictionary<string, object> data )
		{
            m_data = data;
		}
		// initialize action
		public virtual void init()
		{
			if (m_data.ContainsKey("SubSequence"))
			{
				// A sub-sequence lives only as long as this action: it starts on init and is
				// disposed on deinit.
				m_subTemplate = TutorialSequences.loadTemplate( m_data["SubSequence"] );
				m_subTemplate.execute( -1 );
			}
		}
		// de-initialize action
		public virtual void deinit()
		{
			if (m_subTemplate != null)
			{
				m_subTemplate.dispose();
				m_subTemplate = null;
			}
		}
		// dispose action
		public virtual void dispose()
		{
		}
		// update action
		public virtual bool update(float time)
		{
			// By default an action completes on its first update.
			return true;
		}
		// use the next action and merge it with this action, remove it from the sequence if returning true
		public virtual bool use(Action other)
		{
			return false;
		}
	}
	// Used for showing different text in certain scenarios
	public class AlternativeShowText : ShowText
	{
		public static bool Enabled = false;

		public AlternativeShowText( Dictionary<string, object> data ) : base( data )
		{}

		protected override string getText()
		{
			if (Enabled)
			{
				// The alternative text is used once; the flag resets, so later texts revert to the
				// base text.
				Enabled = false;
				string text = SettingsReader.getPossibleString( m_data, "AlternativeText" );
				return Localizer.lookup(text, null);
			}
			return base.getText();
		}
	}


	// Used for creating a branched point in the tutorial
	public class BranchSequence : Action
	{
		public BranchSequence( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			string sequenceName = null;
            if (CYTATEC.instance.isUserRegistered())
			{
				// if user is already registered use the True case
				sequenceName = SettingsReader.getPossibleString( m_data, "True" );
			}
			else
			{
				// if user is not already registered use the False case
				sequenceName = SettingsReader.getPossibleString( m_data, "False" );
			}
			TutorialSequences.SequenceTemplate template = TutorialSequences.getSequence( sequenceName );
			// A missing branch name or sequence throws; the branch runs as its own untracked
			// sequence, alongside this one.
			template.execute( -1 );
		}
	}
	// This action centers on a mech in the mechbay, given the root ID of the mech
	public class CenterOnMech : Action
	{
		private string m_mechTemplateId;

		public CenterOnMech( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			m_mechTemplateId = SettingsReader.getPossibleString( m_data, "Id" );
		}

		public override bool update(float time)
		{
			// Always finishes after one update, whether or not the mech bay was open or a mech
			// matched.
			base.update( time );
			// this is kinda hacky but since center on mech requires the mechbay to be open and
			// available, we check here. as long as center is done while the mechbay is closed,
			// it will not work. the mechbay will return success since it doesnt know whether it
			// was even open or not. hack hack
			if (MechBayController.Instance != null)
			{
				Player player = Player.getPlayer( UserSerialization.ELocation.Home );
				List<Mech> mechs = player.MechData.getAvailableMechs(true, true);
				foreach (Mech mech in mechs)
				{
					string id = UpgradeMatrix.getRoot( mech.Template.Id );
					if ( id == m_mechTemplateId )
					{
						MechBayController.Instance.MechGrid.centerOn( mech, false );
						break;
					}
				}
			}
			return true;
		}
	}

	// This action opens or closes the cinematic borders
	public class CinematicBorders : Action
	{
		public CinematicBorders( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			bool open = SettingsReader.getPossibleBool( m_data, "Open" );
			if (open)
			{
				rendering.Cinematic.Create();
			}
			else
			{
				bool noShowHud = SettingsReader.getPossibleBool( m_data, "NoShowHUD" );
				rendering.Cinematic.Close( !noShowHud );
			}
		}
	}

	// This action is used for disabling the Quit button in combat.
	public class DisableClose : Action
	{
		public DisableClose( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			Transform transform = UnityUtils.getTransform( NGUIUtils.HUD, "Button Quit" );
			transform.gameObject.SetActive(false);
		}
	}

	// This action is used for enabling certain keyboard based input for mech movement and targetting,
	// it does not disable or enable everything, just a subset
	public class EnableCombatInput : Action
	{
		public EnableCombatInput( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			bool active = SettingsReader.getPossibleBool( m_data, "Active" );
			if (active)
			{
				// add a character selected layer and auto select first character
				GameObject mech = Engine.ObjectManager.instance.PlayerMechs[ 0 ];
				Engine.LayerManager.Current.addLayer( new combat.CharacterSelected( mech.GetInstanceID() ) );
			}
			else
			{
				Engine.LayerManager.Current.removeAll();
			}
		}
	}

	// This action is used for enabling certain hints in the hint system
	public class EnableHint : Action
	{
		public EnableHint( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			int id = SettingsReader.getPossibleInt( m_data, "Id" );
			foreach (BubbleTemplate template in BubbleTemplate.Templates)
			{
				if (template.Id == id)
				{
					Hints.Instance.add( template );
					break;
				}
			}
		}
	}

	// This action is used for enabling clicking on the camera and selecting zones in metamap as well as unlocking whichever zone is selected
	public class EnableMetaInput : Action
	{
		public EnableMetaInput( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			bool camera = SettingsReader.getPossibleBool( m_data, "Camera" );
			MetaCamera.Instance.enable( camera );

			bool logic = SettingsReader.getPossibleBool( m_data, "Logic" );
			// turn on input to select zones and deactivate zones that are not allowed
			MetaMapInstance.Instance.SelectionActive = logic;

			// we need to allow limiting unlocks so that ONLY the first zone can be unlocked by clicking yes
			// in the unlock dialog. limit once it's been done once.
			bool limitZones = SettingsReader.getPossibleBool( m_data, "LimitZones" );
			MetaData metaData = MetaData.getMetaData( UserSerialization.ELocation.Home );
			// Unlocks are limited to one while the limit is on.
			metaData.LimitZoneUnlocks = limitZones;
			if (metaData.LimitZoneUnlocks)
			{
				metaData.ZoneUnlockCount = 1;
			}
		}
	}

	// This action enables or completes objectives in combat.
	public class EnableObjective : Action
	{
		public EnableObjective( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			if (Objectives.Instance == null)
			{
				Objectives.Init();
			}
			bool active = SettingsReader.getPossibleBool( m_data, "Active" );
			bool closeOnDispose = !SettingsReader.getPossibleBool( m_data, "NoCloseOnDispose" );
			string locale = SettingsReader.getPossibleString( m_data, "Locale" );
			float offset = SettingsReader.getPossibleFloat( m_data, "Offset" );
			if (active)
			{
				Objectives.Instance.addObjective(locale, offset, closeOnDispose);
			}
			else
			{
				Objectives.Instance.completeObjective(locale);
			}
		}
	}

	// This action, as it's name implies, checks whether registration is done and until it is, it does not enable the next action.
	// It does this by showing the register first time user dialog. It does not activate this dialog if the player is already registered
	public class EnableRegistration : Action
	{
		private bool m_done = false;
		public EnableRegistration( Dictionary<string, object> data ) : base( data )
		{}

		public override void init()
		{
			base.init();
			if (CYTATEC.instance.isUserRegistered())
			{
				// if user is already registered we are done
				m_done = true;
			}
			else
			{
				m_done = false;
				NewUserController.create( onPopupClosed );
			}
		}

		public override bool update(float time)
		{
			base.update(time);
			// Blocks the sequence until the registration popup reports that it has closed.
			return m_done;
		}

		private void onPopupClosed()
		{
			m_done = true;
		}
	}
}
