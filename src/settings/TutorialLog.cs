/*
 * Records the start and end of tutorial steps in static fields and sends each one as a log event
 * through ClientPLog. currentStepStartRecord opens a record and logs it with step type 0.
 * currentStepEndRecord closes the record only when the id matches, logs step type 1 with the
 * elapsed time and end rank, then clears everything. TutorialDataStep and InitialTargetIndexStep
 * translate game step numbers into those ids. Only one record can be open at a time, and a new
 * start discards any unfinished one.
 */
using System.Collections.Generic;
using Platform;
using world;
using UI;
using UnityEngine;
using utils;
using net;

namespace settings
{
	public class TutorialLog
	{
        #region data
        public static string m_tutorialId = null;
        public static string m_tutorialName;
        public static Dictionary<string,object> m_details;
        public static long m_beginTime = 0;
        public static int m_beginToleLevel = 0;
        public static int m_endRoleLevel = 0;
        public static int m_vipLevel = 0;
        public static long m_useTime;
        public static int m_stepType;
        #endregion
        #region record
        /// <summary>
        /// Resets to an empty record; the -1 time and -2 step type mark that no step has been
        /// started or ended.
        /// </summary>
        public static void clearRecord ()
        {
            m_tutorialId =null;
            m_tutorialName = null;
            m_details = null;
            m_beginTime = 0;
            m_beginToleLevel=0;
            m_endRoleLevel=0;
            m_vipLevel=0;
            m_useTime=-1;
            m_stepType=-2; 
        }
        public static void currentStepStartRecord (string tutorial_id, string tutorial_name)
        {
            
            // Clearing first means an unfinished earlier record is dropped without an end event.
            clearRecord ();
            
            m_tutorialId = tutorial_id;
            m_tutorialName = tutorial_name;
            m_beginTime = TimeUtils.getClientTimeMilliseconds ();
            m_vipLevel = 0;
            m_stepType = 0;

            Player player = Player.getPlayer (UserSerialization.ELocation.Home);
            m_beginToleLevel = player.CommandRank;

            // The end level and elapsed time are logged as null because the step has only begun.
            ClientPLog.TutorialLog (m_tutorialId, m_tutorialName, m_details, m_beginTime.ToString(), m_beginToleLevel.ToString(), null, m_vipLevel.ToString(), null, m_stepType.ToString());

        }
        public static void currentStepEndRecord (string tutorial_id)
        {
            // Ids that do not match the open record are ignored, so an end with no prior start
            // does nothing, since m_tutorialId is null after clearRecord.
            if (string.Compare (m_tutorialId, tutorial_id) != 0 || string.IsNullOrEmpty (tutorial_id)) {
                return;
            }
            // Elapsed milliseconds since the start; for example, begin 10000 and now 13500 give
            // 3500.
            m_useTime = TimeUtils.getClientTimeMilliseconds() - m_beginTime;
            m_stepType = 1;

            Player player =Player.getPlayer (UserSerialization.ELocation.Home);
            m_endRoleLevel = player.CommandRank;

            ClientPLog.TutorialLog (m_tutorialId, m_tutorialName, m_details, m_beginTime.ToString(), m_beginToleLevel.ToString(), m_endRoleLevel.ToString(), m_vipLevel.ToString(), m_useTime.ToString(), m_stepType.ToString());
            clearRecord ();
        }
        /// <summary>
        /// Only the listed step values close a record; for example, 6 yields "003", the id opened
        /// by getPostOpeningCinematicSequence, while any unlisted value returns without logging.
        /// </summary>
        public static void TutorialDataStep (int tutorialDataStep)
        {

            string temp_id = null;
            switch(tutorialDataStep)
            {
                case 1:
                    temp_id = "001";
                    break;
                case 6:
                    temp_id = "003";
                    break;
                case 5:
                    temp_id = "004";
                    break;
                case 19:
                    temp_id = "005";
                    break;
                case 18:
                    temp_id = "006";
                    break;
                case 14:
                    temp_id = "008";
                    break;
                case 22:
                    temp_id = "009";
                    break;
                default:
                    temp_id = null;
                    break;
            }
            if (string.IsNullOrEmpty (temp_id)) {
                return;
            }

            currentStepEndRecord(temp_id);
        }
        /// <summary>
        /// Same lookup for initial target indices: 1 gives "002" and 3 gives "007"; anything else
        /// is ignored.
        /// </summary>
        public static void InitialTargetIndexStep (int initialTargetIndex)
        {
            string temp_id = null;
            switch(initialTargetIndex)
            {
                case 1:
                    temp_id = "002";
                    break;
                case 3:
                    temp_id = "007";
                    break;
                default:
                    temp_id = null;
                    break;
            }
            if (string.IsNullOrEmpty (temp_id)) {
                return;
            }
            
            currentStepEndRecord(temp_id);
        }
        #endregion
    }
}
