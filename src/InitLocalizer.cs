/// <summary>
/// Loads localised text after the manifest, shows a progress label and completes on
/// Localizer.OnComplete; repeated failures end in the no-network fatal.
/// </summary>
public class InitLocalizer : utils.BatchJob
{	
	public const int LOADING_SEGMENT_COUNT = 1;
	private int m_retries = 0;

	public InitLocalizer ()
	{
		AddDependency(typeof (InitManifest));
		
		m_retries = 3;
	}

	public override void Perform ()
	{
        title.ProgressBar.SegmentLoading =
            Localizer.lookup("internal", "initLocale");

		TitleInstance.OnAssetLoadProgress(0);

        // attempt to cache the Localizer
        Localizer.OnComplete += OnLocalizerReady;
        
        Localizer.OnFailure += OnLocalizerFailure;

        Localizer.init ();		
	}
	
	protected void OnLocalizerReady()
	{
        title.ProgressBar.segmentComplete(0);

		TitleInstance.OnAssetLoadProgress(0);

		Localizer.OnComplete  -= OnLocalizerReady;
				
		Localizer.OnFailure -= OnLocalizerFailure;
		
		OnComplete();
	}
	
	/// <summary>
	/// m_retries starts at 3 and is decremented before the test: 3→2 and 2→1 call init again, and
	/// 1→0 gives up, so init runs three times in all. The handlers stay subscribed across retries.
	/// </summary>
	protected void OnLocalizerFailure()
	{
		// try the Localizer up to 3 times.
		if( 0 < -- m_retries )
		{
			Localizer.init();
		}
		else
		{
			Localizer.OnComplete -= OnLocalizerReady;
			
			Localizer.OnFailure -= OnLocalizerFailure;
			
			utils.StatsManager.init_failed(GetType().Name);

            UI.Fatals.NoNetworkAccess();
            
            return;
		}
	}
}
