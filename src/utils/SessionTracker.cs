namespace utils
{
    // Play time in seconds: the totals the server sent at session start, plus the client time
    // since then. Before init every total is the time since the class was first used.
    public class SessionTracker
    {
        private static long m_timeInGame = 0;
        private static long m_timeAtCommandRank = 0;
        private static long m_timeAtTier = 0;

        private static long m_sessionStart = TimeUtils.getClientTimeSeconds();
        private static long m_commandRankStart = m_sessionStart;
        private static long m_tierStart = m_sessionStart;

        public static void init(long timeInGame, long timeAtCommandRank, long timeAtTier)
        {
            long now = TimeUtils.getClientTimeSeconds();

            m_timeInGame = timeInGame;
            m_timeAtCommandRank = timeAtCommandRank;
            m_timeAtTier = timeAtTier;

            m_sessionStart = now;
            m_commandRankStart = now;
            m_tierStart = now;
        }

        // Forgets the server totals, for a new login; the clocks restart now.
        public static void reset()
        {
            init(0, 0, 0);
        }

        public static long getTimeInGame()
        {
            return m_timeInGame + (TimeUtils.getClientTimeSeconds() - m_sessionStart);
        }

        public static long getTimeAtCommandRank()
        {
            return m_timeAtCommandRank + (TimeUtils.getClientTimeSeconds() - m_commandRankStart);
        }

        public static long getTimeAtTier()
        {
            return m_timeAtTier + (TimeUtils.getClientTimeSeconds() - m_tierStart);
        }

        public static void resetTimeAtCommandRank()
        {
            m_timeAtCommandRank = 0;
            m_commandRankStart = TimeUtils.getClientTimeSeconds();
        }

        public static void resetTimeAtTier()
        {
            m_timeAtTier = 0;
            m_tierStart = TimeUtils.getClientTimeSeconds();
        }
    }
}
