/*
 * Loads the asset manifest once the server list is known, labels the progress bar, completes
 * through OnManifestReady and retries failures before showing a fatal.
 */
using UnityEngine;


public class InitManifest : utils.BatchJob
{    
    public const int LOADING_SEGMENT_COUNT = 1;
    
	private int m_retries = 0;
	    
    public InitManifest()
    {
        AddDependency(typeof (InitServerList));

		m_retries = 3;
    }
    
    public override void Perform()
    {    
        title.ProgressBar.SegmentLoading =
            Localizer.lookup("internal", "initManifest");

        TitleInstance.OnAssetLoadProgress(0);

        utils.ManifestManager.OnManifestReady += OnManifestReady;
        
        utils.ManifestManager.OnManifestFailure += OnManifestFailure;

        utils.ManifestManager.init();
    }
    
    protected void OnManifestReady()
    {
        title.ProgressBar.segmentComplete(0);

		TitleInstance.OnAssetLoadProgress(0);

        utils.ManifestManager.OnManifestReady -= OnManifestReady;
        
        utils.ManifestManager.OnManifestFailure -= OnManifestFailure;

        // The handlers are removed before completing, so a later manifest event cannot complete
        // this job a second time.
        OnComplete();
    }
    
    /// <summary>
    /// With m_retries starting at 3, the manifest is requested three times in all. After the last
    /// failure the handlers are removed, the failure is counted and the no-network fatal is shown
    /// without OnComplete.
    /// </summary>
    protected void OnManifestFailure()
    {
        // try the manifest up to 3 times.
		if( 0 < -- m_retries )
		{
			utils.ManifestManager.init();
		}
		else
        {    
            utils.ManifestManager.OnManifestReady -= OnManifestReady;
            
            utils.ManifestManager.OnManifestFailure -= OnManifestFailure;
            
            utils.StatsManager.init_failed(GetType().Name);

            UI.Fatals.NoNetworkAccess();
            
            return;
        }
    }
}
