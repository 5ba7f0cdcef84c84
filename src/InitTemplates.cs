/*
 * Builds all gameplay settings and templates from the loaded config once the config and localizer
 * jobs finish, then registers promotion hooks and drops the config. Each Init reads the same
 * config dictionary in a fixed order. An exception from any of them skips the rest, is logged and
 * counted, and ends startup with the ClientDisabled fatal instead of OnComplete.
 */
using utils;
using System.Collections.Generic;
using System;

using settings;

public class InitTemplates : BatchJob
{	
	public InitTemplates ()
	{
		AddDependency(typeof(InitConfig));
        AddDependency(typeof(InitLocalizer));
	}
	
	public override void Perform ()
	{
		try
        {
            Dictionary<string, object> config = ConfigManager.config;

            // This is settings.QualitySettings, not Unity's; InitQualitySettings depends on this
            // job and reads its profile.
            QualitySettings.Init( config );


            units.UnitFactory.Init();
            
            // UpgradeMatrix is set up in two steps: PreInit here, and Init with the config only
            // after ComponentTemplate and BoostTemplate.
            UpgradeMatrix.PreInit();
            
            PromoSettings.Init( config );
            
            ClientSettings.Init(config);
            
            CapTemplate.Init(config);
            
            CritTemplate.Init(config);
            
            ArmorTemplate.Init(config);

            combat.WeaponTemplate.Init( config );

            StateMachineTemplate.Init(config);
            
            ObjectTemplate.Init(config);

            units.SpecialAbilityTemplate.Init( config );

            Settings.Init(config);
            
            MechTemplate.Init(config);
            
            EnemyTemplate.Init(config);
            
            SpawnWavesSettings.Init(config);

            SkinColors.Init(config);
            
            ComponentTemplate.InitComponents(config);
            
            BoostTemplate.InitBoosts(config);
            
    		UpgradeMatrix.Init(config);
            
            SoundTemplate.Init(config);
            
            MeritTemplate.Init(config);
            
            settings.ProjectileTemplate.Init(config);
            
            Tutorial.Init(config);
            
            TerrainTileTemplate.Init(config);
            
            Rewards.Init(config);

            BubbleTemplate.Init(config);
            
            LoadoutTemplate.Init(config);

        	TutorialSequences.Init(config);

            StructureModifiers.Init(config);
            
            BundleTemplate.Init(config);

            BalanceSettings.Init(config);

            settings.PowerTemplate.InitTemplates(config);

            settings.ObjectivesTemplate.Init(config);

            settings.MetaMap.Init(config);
       
            settings.MetaMapScripts.Init(config);

            settings.AllianceFlag.Init(config);

            settings.Regions.Init(config);

            settings.StaticCacheSettings.Init(config);

            settings.ZoneWarSettings.Init(config);

            DecalManager.Init();

            // Subscribing before the isReady check covers both cases: if promotions are already
            // ready the handler runs now, otherwise it runs when onReady fires.
            Platform.PromoManager.onReady += promoOnReady;

            if(Platform.PromoManager.isReady)
            {
                promoOnReady();
            }

            // Called only after every Init above has read the config.
            ConfigManager.destroy();
        
            OnComplete();
		}
		catch( Exception e )
		{
			Logger.Exception(e);

			StatsManager.init_failed(GetType().Name);

			UI.Fatals.ClientDisabled();
		}
	}

    private void promoOnReady()
    {
        // The handler removes itself first, so it runs once even when it is called directly above.
        Platform.PromoManager.onReady -= promoOnReady;

        Settings.promoOnReady();
        ObjectTemplate.promoOnReady();
        MechTemplate.promoOnReady();
    }
}
