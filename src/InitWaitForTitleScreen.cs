/*
 * Completes when the title screen's start callback fires, which is hooked at construction; Perform
 * does nothing.
 */
using UnityEngine;
using utils;

public class InitWaitForTitleScreen : BatchJob
{
	public InitWaitForTitleScreen()
	{
		TitleInstance.OnStart = new TitleInstance.Callback(this.OnComplete);
	}

	public override void Perform()
	{
	}
}
