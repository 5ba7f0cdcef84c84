using System;
using UnityEngine;

namespace utils
{
    // Server time is the time the session payload gave, carried forward by the client clock, so it
    // runs on while the game is paused. Before Init it is the client time. Times are in seconds
    // since 1970-01-01 UTC unless the name says milliseconds.
    public class TimeUtils
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Server minus client, in milliseconds.
        private static long m_serverOffsetMilliseconds = 0;

        private static bool m_paused = false;
        private static float m_pausedTimeScale = 1f;

        public static void Init(long serverTime)
        {
            m_serverOffsetMilliseconds = serverTime * 1000 - getClientTimeMilliseconds();
        }

        public static long getServerTime()
        {
            return getServerTimeMilliseconds() / 1000;
        }

        public static long getServerTimeMilliseconds()
        {
            return getClientTimeMilliseconds() + m_serverOffsetMilliseconds;
        }

        public static long getClientTimeMilliseconds()
        {
            return (long)(DateTime.UtcNow - EPOCH).TotalMilliseconds;
        }

        public static long getClientTimeSeconds()
        {
            return getClientTimeMilliseconds() / 1000;
        }

        // For example 480 in UTC+8 and -300 in UTC-5.
        public static int getUtcOffsetMinutes()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        }

        // Stops game time by setting Time.timeScale to zero, and gives back the scale it had on
        // resume. Repeated calls with the same value change nothing, so Unity reporting one pause
        // twice can't lose the saved scale.
        public static void Pause(bool pause)
        {
            if (pause == m_paused)
            {
                return;
            }

            m_paused = pause;

            if (pause)
            {
                m_pausedTimeScale = Time.timeScale;
                Time.timeScale = 0f;
            }
            else
            {
                Time.timeScale = m_pausedTimeScale;
            }
        }

        // Called when a scene starts or ends: lifts any pause and sets game time back to normal
        // speed.
        public static void Reset()
        {
            m_paused = false;
            m_pausedTimeScale = 1f;
            Time.timeScale = 1f;
        }

        // A duration in its two largest units: 90061 gives "1d 1h", 3725 gives "1h 2m", 125 gives
        // "2m 5s" and 42 gives "42s". Negative durations count as zero.
        public static string format(long seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }

            long days = seconds / 86400;
            long hours = (seconds % 86400) / 3600;
            long minutes = (seconds % 3600) / 60;
            long secs = seconds % 60;

            if (days > 0)
            {
                return hours > 0 ? days + "d " + hours + "h" : days + "d";
            }
            if (hours > 0)
            {
                return minutes > 0 ? hours + "h " + minutes + "m" : hours + "h";
            }
            if (minutes > 0)
            {
                return secs > 0 ? minutes + "m " + secs + "s" : minutes + "m";
            }
            return secs + "s";
        }

        // A clock reading of whole seconds, the fraction dropped: 185.7 gives "3:05" and 3725
        // gives "1:02:05".
        public static string asString(float seconds)
        {
            long total = seconds > 0 ? (long)seconds : 0;

            long hours = total / 3600;
            long minutes = (total % 3600) / 60;
            long secs = total % 60;

            if (hours > 0)
            {
                return hours + ":" + minutes.ToString("00") + ":" + secs.ToString("00");
            }
            return minutes + ":" + secs.ToString("00");
        }
    }
}
