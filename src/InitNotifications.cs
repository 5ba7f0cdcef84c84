/*
 * Starts NotificationsManager after the net.CYTATEC session and the title screen are ready, and
 * completes when its callback fires.
 */
using UnityEngine;
using Platform;

public class InitNotifications : utils.BatchJob
{
    public InitNotifications()
    {
        AddDependency(typeof (InitCYTATEC));
        AddDependency(typeof (InitWaitForTitleScreen));
    }
    public override void Perform()
    {
        NotificationsManager.Init(OnComplete);
    }
}
