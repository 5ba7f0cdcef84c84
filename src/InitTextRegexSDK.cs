/// <summary>
/// Initialises TextRegexManager in the constructor rather than in Perform, which only completes the
/// job.
/// </summary>
public class InitTextRegexSDK : utils.BatchJob
{
    const string gameId = "YOUR_GAME_ID";
    const string gameKey = "YOUR_GAME_KEY";
    const bool logEnable = true;

    public InitTextRegexSDK()
	{		
        utils.TextRegexManager.init();
    }
    
    public override void Perform()
    {
        OnComplete();
    }
}
