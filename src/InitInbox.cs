/*
 * Fetches the player's inbox once the net.CYTATEC session is up, stores the raw response on
 * UserSerialization.InboxData and completes. On failure it counts the error, logs the code and
 * shows the ClientDisabled fatal without completing.
 */
using rpc;

public class InitInbox : utils.BatchJob
{
    public InitInbox()
    {
        AddDependency(typeof(InitCYTATEC));
    }
    
    public override void Perform()
    {
        net.ResponsePromise promise = Transaction.inbox();
            promise.onSuccess = OnInboxLoadSuccess;
            promise.onFailure = OnInboxLoadFailure;
    }
        
    void OnInboxLoadSuccess(object inboxData)
    {
        world.UserSerialization.InboxData = inboxData;

        OnComplete();
    }
    
    void OnInboxLoadFailure(int code)
    {
        utils.StatsManager.init_failed(GetType().Name);

        string msg = "InitInbox failed: code=" + code;

        Logger.Crash(msg);

        UI.Fatals.ClientDisabled();
    }
}
