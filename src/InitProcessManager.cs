/*
 * Has no dependencies; the job finishes when ProcessManager.Init calls back, and the callback's
 * data is ignored.
 */
using Engine;

/// <summary>
/// Initializes the ProcessManager.
/// </summary>
public class InitProcessManager : utils.BatchJob
{
	public InitProcessManager ()
	{ 
	}

	public override void Perform ()
	{
        ProcessManager.Init(OnProcessManagerReady);
    }

    private void OnProcessManagerReady(object data)
    {
        OnComplete();
    }
}
