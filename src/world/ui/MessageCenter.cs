/*
 * Declares two callback delegate types, one receiving a success flag, plus inbox topic values.
 */
namespace world.ui {
    public delegate void OnCloseCallback();
    public delegate void OnResultCallback(bool success);

    public enum InboxTopic {
        Invasion,
        Message,
        Attack,
        Reward,
        Alliance,
        SysReward
    }
}
