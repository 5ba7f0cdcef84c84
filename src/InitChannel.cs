/*
 * Runs ChannelManager.init after templates, asset bundles and the title-screen wait.
 */
using Platform;

/// <summary>
/// Initializes the ChannelManager.
/// </summary>
public class InitChannel : utils.BatchJob
{	
	public InitChannel ()
	{
		AddDependency(typeof(InitTemplates));
		AddDependency(typeof(InitAssetBundles));
		AddDependency(typeof(InitWaitForTitleScreen));
	}

	public override void Perform ()
	{
		ChannelManager.init(OnComplete, onInitFailed, false);
	}
	/// <summary>
	/// Failure is not fatal: the message is dropped and the job completes just as on success.
	/// </summary>
	private void onInitFailed(string _message) {
        OnComplete();
	}
}
