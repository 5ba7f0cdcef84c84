/// <summary>
/// Fetches the server list after the SDK and retries on failure. Unlike the other loaders it never
/// stops startup, because it falls back to a default server.
/// </summary>
public class InitServerList : utils.BatchJob
{
	public const int LOADING_SEGMENT_COUNT = 1;
	private int m_retries = 0;
    
    public InitServerList()
    {
        AddDependency(typeof (InitSDK));
		m_retries = 3;
    }
    
    public override void Perform()
    {
        utils.ServerListManager.OnServerListReady += OnServerListReady;
        
        utils.ServerListManager.OnServerListFailure += OnServerListFailure;

        utils.ServerListManager.init();
    }
    
    protected void OnServerListReady()
    {
        utils.ServerListManager.OnServerListReady -= OnServerListReady;
        
        utils.ServerListManager.OnServerListFailure -= OnServerListFailure;

        OnComplete();
    }
    
    /// <summary>
    /// m_retries starts at 3 and is decremented before the test, so init runs three times. After
    /// the third failure the handlers are removed and the job still completes.
    /// </summary>
    protected void OnServerListFailure()
    {        
		// try the server list up to 3 times.
		if( 0 < -- m_retries )
		{
			utils.ServerListManager.init();
		}
		else
        {
            utils.ServerListManager.OnServerListReady -= OnServerListReady;
            
            utils.ServerListManager.OnServerListFailure -= OnServerListFailure;

            // fall back to the default server if we cannot get the list.
            utils.ServerListManager.setDefalutServer();

            OnComplete();
        }
    }
}
