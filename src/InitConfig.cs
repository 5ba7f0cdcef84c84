public class InitConfig : utils.BatchJob
{	
    public const int LOADING_SEGMENT_COUNT = 1;
	private int m_retries = 0;
	public InitConfig ()
	{
		// dependencies
		AddDependency(typeof (InitAnnounce));
		AddDependency(typeof (InitManifest));
#if UNITY_DEV || UNITY_DEVELOPER_BUILD || DEBUG
		AddDependency (typeof (InitClientPLog));
#endif

		m_retries = 3;
		
	}
	
	public override void Perform ()
	{
        title.ProgressBar.SegmentLoading =
            Localizer.lookup("internal", "initConfig");

		TitleInstance.OnAssetLoadProgress(0);

        // attempt to load the config
        utils.ConfigManager.OnConfigReady += OnConfigReady;
        
        utils.ConfigManager.OnConfigFailure += OnConfigFailure;

        utils.ConfigManager.init ();		
	}
	
	protected void OnConfigReady()
	{
	    title.ProgressBar.segmentComplete(0);

		TitleInstance.OnAssetLoadProgress(0);

		utils.ConfigManager.OnConfigReady  -= OnConfigReady;
				
		utils.ConfigManager.OnConfigFailure -= OnConfigFailure;
		
		OnComplete();
	}
	
	protected void OnConfigFailure()
	{
		// try the config up to 3 times.
		if( 0 < -- m_retries )
		{
			utils.ConfigManager.init();
		}
		else
		{
			utils.ConfigManager.OnConfigReady -= OnConfigReady;
			
			utils.ConfigManager.OnConfigFailure -= OnConfigFailure;
			
			utils.StatsManager.init_failed(GetType().Name);

            UI.Fatals.NoNetworkAccess();
            
            return;
		}
	}
}
