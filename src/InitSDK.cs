/*
 * Initialises SdkU3dManager after network reachability and the process manager, and skips init
 * when the SDK already reports itself initialised.
 */
using BrivoRix.Unity3d;

public class InitSDK : utils.BatchJob
{
	public delegate void OnInitCpmplete();
	public OnInitCpmplete m_initComplete;
	
	public InitSDK (OnInitCpmplete initComplete = null) 
	{
		AddDependency(typeof (InitVerifyNetworkReachability));
		AddDependency(typeof (InitProcessManager));

		m_initComplete = initComplete;
	}
	
	public override void Perform()
	{
		if(SdkU3dManager.IsInit)
		{
			InitComplete();			
		}
		else
		{
			SdkU3dManager.init(InitComplete);
		}
	}
	
	/// <summary>
	/// OnComplete runs first, then the optional caller callback, which is then cleared so it fires
	/// at most once.
	/// </summary>
	private void InitComplete()
	{
		OnComplete();

		if (m_initComplete != null)
		{
			m_initComplete();
			m_initComplete = null;
		}
	}
}
