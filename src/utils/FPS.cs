using System;

namespace utils
{
    // Frames per second, counted by the scene's Update over each whole second of game time.
    // Frames stays 0 until the first second has passed.
    public class FPS
    {
        private static int m_frames = 0;
        private static int m_count = 0;
        private static float m_elapsed = 0;

        public static int Frames
        {
            get { return m_frames; }
        }

        public static void update(float elapsedSeconds)
        {
            m_count++;
            m_elapsed += elapsedSeconds;

            if (m_elapsed >= 1f)
            {
                // e.g. 31 frames in 1.033 s gives 30.
                m_frames = (int)Math.Round(m_count / m_elapsed);
                m_count = 0;
                m_elapsed = 0;
            }
        }
    }
}
