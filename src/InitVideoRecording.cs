/*
 * Initialises video recording once InitChannel is done, then completes synchronously.
 */
using Platform;
using utils;

public class InitVideoRecording : BatchJob
{
	public InitVideoRecording()
	{
		AddDependency(typeof(InitChannel));
	}

	public override void Perform()
	{
		RecordVideoManager.init();
		OnComplete();
	}
}
