/*
 * Stops init through the fatal no-network path when the device reports no reachability; otherwise
 * it completes immediately.
 */
using UnityEngine;
using utils;
using UI;

public class InitVerifyNetworkReachability : BatchJob
{
	public InitVerifyNetworkReachability()
	{
	}

	public override void Perform()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Fatals.NoNetworkAccess();
		}
		else
		{
			OnComplete();
		}
	}
}
