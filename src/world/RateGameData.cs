/*
 * Tracks when the player may be asked to rate the game: win counts against bots and players, last
 * battle outcome, rank, a done marker and a retry time, all in one dictionary under keys built by
 * the static getters. Each setter writes the dictionary and sends the whole map to the server
 * through saveToPlayer. Once the done key exists, win, lose and setPlayerRank change nothing.
 * rateGame opens the popup and onRateGameResult records the player's choice.
 */
using System;
using System.Collections.Generic;
using settings;

namespace world
{
    public class RateGameData
    {
        public delegate void onRatingFinished();
        public onRatingFinished OnRatingFinished;
        /// <summary>
        /// Added to server time by askLater: a Later answer at time T sets the retry time to T plus
        /// 900.
        /// </summary>
        private const long RATE_COOLDOWN_SECONDS = 900L;
        private const string WIN_PVP = "wp";
        private const string WIN_PVE = "we";
        private const string RANK = "r";
        private const string LAST_BATTLE = "lb"; //if it was a lose or not
        private const string DONE = "d";
        private const string ASK_AGAIN = "a";
        private object m_data;
        /// <summary>
        /// Static, so every instance shares the same flag; each event overwrites it with
        /// showScreen's result.
        /// </summary>
        public static bool ShowScreen = false;

        public RateGameData()
        {
            m_data = new Dictionary<string, object>();
        }

        public static bool RatingEnabled = true;

        public void load(object data)
        {
            if (data == null)
            {
                m_data = new Dictionary<string, object>();
            }
            else
            {
                m_data = data;
            }
        }

        public object save()
        {
            return m_data;
        }

        /// <summary>
        /// Sends the full dictionary on every change, not just the changed key.
        /// </summary>
        void saveToPlayer()
        {
            rpc.Player.save_rate_app_data(m_data as Dictionary<string, object>);
        }

        /// <summary>
        /// bot selects the PVE counter, otherwise the PVP counter.
        /// </summary>
        public void win(bool bot)
        {
            if (!isDone())
            {
                setLastBattleLost(false);
                addWin(bot? getWinPVEKey():getWinPVPKey());
                ShowScreen = showScreen();
            }
        }
        
        public void lose()
        {
            if (!isDone())
            {
                setLastBattleLost(true);
                ShowScreen = showScreen();
            }
        }

        public void setPlayerRank(int rank)
        {
            if (!isDone())
            {
                setRank(rank);
                ShowScreen = showScreen();
            }
        }

        /// <summary>
        /// With true the whole map is cleared, including the done marker and retry time. With false
        /// only rank and both win counts are zeroed; setPlayerRank skips the rank when rating is
        /// already done, while the win keys are still written.
        /// </summary>
        public void resetRatingConditions(bool resetRatingIsDoneAsWell)
        {
            if (resetRatingIsDoneAsWell)
                m_data=new Dictionary<string, object>();
            else
            {
                setPlayerRank(0);
                ((Dictionary<string, object>) m_data)[getWinPVEKey()] = 0;
                ((Dictionary<string, object>) m_data)[getWinPVPKey()] = 0;
            }
            saveToPlayer();
        }

        /// <summary>
        /// Returns false, so every caller sets ShowScreen to false.
        /// </summary>
        bool showScreen()
        {
            return false;
        }

        public void rateGame(System.Action onPopupClosed=null)
        {
            ui.RateGameController.Create(onRateGameResult, onPopupClosed);
        }

        /// <summary>
        /// DontShowAgain and GiveFeedback store 0 under the done key and GoStoreRate stores 1; any
        /// value marks rating done, since isDone only checks that the key exists. Later instead
        /// zeroes the counters and sets a retry time.
        /// </summary>
        void onRateGameResult(ui.RateGameController.RatingResult result)
        {
            switch (result)
            {
                case ui.RateGameController.RatingResult.DontShowAgain:
                    done(0);
                    break;
                case ui.RateGameController.RatingResult.GoStoreRate:
                    // The store page opens only when a download URL is known; rating is marked
                    // done either way.
                    if (!string.IsNullOrEmpty(utils.ServerListManager.DownloadUrl))
                    {
                        UnityEngine.Application.OpenURL(utils.ServerListManager.DownloadUrl);
                    }
                    done(1);
                    break;
                case ui.RateGameController.RatingResult.GiveFeedback:
                    done(0);
                    break;
                case ui.RateGameController.RatingResult.Later:
                    resetRatingConditions(false);
                    askLater();
                    break;
            }
            ShowScreen = showScreen();
        }

        /// <summary>
        /// A missing key starts the count at 1; otherwise the stored value is read through Convert
        /// and incremented.
        /// </summary>
        void addWin(string key)
        {
            if (!((Dictionary<string, object>) m_data).ContainsKey(key))
            {
                ((Dictionary<string, object>)m_data)[key] = 1;
            }
            else
            {
                Int32 wins = getWins(key);
                wins++;
                ((Dictionary<string, object>) m_data)[key] = wins;
            }
            saveToPlayer();
        }

        void setLastBattleLost(bool lost)
        {
            ((Dictionary<string, object>) m_data)[getLastBattleLostKey()] = lost;
            saveToPlayer();
        }

        bool getLastBattleLost()
        {
            if (((Dictionary<string, object>)m_data).ContainsKey(getLastBattleLostKey()))
            {
                return Convert.ToBoolean(((Dictionary<string, object>)m_data)[getLastBattleLostKey()]);
            }
            else
            {
                return false;
            }
        }

        void setRank(int rank)
        {
            ((Dictionary<string, object>) m_data)[getRankKey()] = rank;
            saveToPlayer();
        }

        int getRank()
        {
            if (((Dictionary<string, object>)m_data).ContainsKey(getRankKey()))
            {
                return Convert.ToInt32(((Dictionary<string, object>)m_data)[getRankKey()]);
            }
            else
            {
                return 0;
            }
        }

        int getWins(string key)
        {
            if (((Dictionary<string, object>)m_data).ContainsKey(key))
            {
                return Convert.ToInt32(((Dictionary<string, object>)m_data)[key]);
            }
            else
            {
                return 0;
            }
        }

        void done(int val)
        {
            ((Dictionary<string, object>) m_data)[getDoneKey()] = val;
            saveToPlayer();
        }

        /// <summary>
        /// Only presence of the key counts, whatever value done stored.
        /// </summary>
        bool isDone()
        {
            return ((Dictionary<string, object>)m_data).ContainsKey(getDoneKey());
        }

        void askLater()
        {
            long currentTime = utils.TimeUtils.getServerTime();
            ((Dictionary<string, object>)m_data)[getAskAgainKey()] = currentTime + RATE_COOLDOWN_SECONDS;
            saveToPlayer();
        }

        /// <summary>
        /// True when no retry time is stored or server time has reached it.
        /// </summary>
        bool mayAsk()
        {
            if (((Dictionary<string, object>) m_data).ContainsKey(getAskAgainKey()))
            {
                long currentTime = utils.TimeUtils.getServerTime();
                long ra = Convert.ToInt64(((Dictionary<string, object>) m_data)[getAskAgainKey()]);
                return currentTime >= ra;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Each key is its constant with the same numeric suffix appended, so entries stored under
        /// other suffixes are not read.
        /// </summary>
        public static string getWinPVEKey()
        {
            return WIN_PVE + 1804;
        }

        public static string getWinPVPKey()
        {
            return WIN_PVP + 1804;
        }

        public static string getRankKey()
        {
            return RANK + 1804;
        }

        public static string getLastBattleLostKey()
        {
            return LAST_BATTLE + 1804;
        }

        public static string getAskAgainKey()
        {
            return ASK_AGAIN + 1804;
        }

        public static string getDoneKey()
        {
            return DONE + 1804;
        }
    }
}
