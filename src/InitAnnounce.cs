/*
 * Batch job that runs after InitServerList and initialises the system announcement manager,
 * retrying on failure. It subscribes to both events before calling init. It unsubscribes once init
 * succeeds or it gives up, and on the final failure it records the failure and raises the
 * no-network fatal.
 */
using utils;

public class InitAnnounce : BatchJob
{
	public const int LOADING_SEGMENT_COUNT = 1;

	int m_retries;

	public  InitAnnounce()
	{
		AddDependency(typeof(InitServerList));
		m_retries = 3;
	}

	public override void Perform()
	{
		SystemAnnounceManager.OnSystemAnnounceReady += OnSystemAnnounceReady;
		SystemAnnounceManager.OnSystemAnnounceFailure += OnSystemAnnounceFailure;
		SystemAnnounceManager.init();
	}

	protected void OnSystemAnnounceReady()
	{
		SystemAnnounceManager.OnSystemAnnounceReady -= OnSystemAnnounceReady;
		SystemAnnounceManager.OnSystemAnnounceFailure -= OnSystemAnnounceFailure;
		OnComplete();
	}

	protected void OnSystemAnnounceFailure()
	{
		// Because of the pre-decrement, a count of 3 means the first two failures retry and the
		// third gives up, so init runs at most three times.
		if((--m_retries) > 0)
		{
			SystemAnnounceManager.init();
		}
		else
		{
			SystemAnnounceManager.OnSystemAnnounceReady -= OnSystemAnnounceReady;
			SystemAnnounceManager.OnSystemAnnounceFailure -= OnSystemAnnounceFailure;
			StatsManager.init_failed(GetType().Name);
			UI.Fatals.NoNetworkAccess();
		}
	}
	
}
