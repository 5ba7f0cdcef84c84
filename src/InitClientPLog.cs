#if UNITY_DEV || UNITY_DEVELOPER_BUILD || DEBUG

using UnityEngine;
using Platform;

public class InitClientPLog : utils.BatchJob
{	
	public InitClientPLog ()
	{
		AddDependency(typeof(InitSDK));
	}

	public override void Perform ()	
	{
		ClientPLog.init();
		OnComplete();
	}
}

#endif
