namespace Engine
{
/// <summary>
/// The game's clock: the scenes advance it once a frame and hand its delta to everything they update.
/// </summary>
public class GlobalTime
{
    private static GlobalTime s_instance = null;

    private float m_delta;

    public static GlobalTime Instance
    {
        get { return s_instance; }
    }

    public static void Init()
    {
        s_instance = new GlobalTime();
    }

    /// <summary>
    /// Seconds of game time in the last update.
    /// </summary>
    public float Delta
    {
        get { return m_delta; }
    }

    /// <summary>
    /// Advances the clock by the frame time and returns the game time that passed.
    /// </summary>
    public float update(float deltaTime)
    {
        m_delta = deltaTime;
        return m_delta;
    }
}
}
