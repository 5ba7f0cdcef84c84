using UnityEngine;

namespace Engine
{
/// <summary>
/// The notice that the game server can't be reached. The net code sets the state after each
/// request; the scene's Update shows the notice once the connection has been lost for DELAY
/// seconds, and takes it away when a request gets through again.
/// </summary>
public class NetworkLossLayer
{
    public enum State
    {
        Connected,
        NotConnected
    }

    private const float DELAY = 2f;
    private const string PREFAB = "UI/Game/NetworkLoss";

    private static State s_state = State.Connected;
    private static float s_lostSeconds = 0f;
    private static GameObject s_notice = null;

    public static void SetState(State state)
    {
        s_state = state;
        if (state == State.Connected)
        {
            s_lostSeconds = 0f;
            hide();
        }
    }

    public static void Update(float time)
    {
        if (s_state == State.Connected)
        {
            return;
        }

        s_lostSeconds += time;
        if (s_lostSeconds >= DELAY && s_notice == null)
        {
            s_notice = utils.NGUIUtils.Create(PREFAB, 1);
        }
    }

    private static void hide()
    {
        if (s_notice != null)
        {
            Object.Destroy(s_notice);
            s_notice = null;
        }
    }
}
}
