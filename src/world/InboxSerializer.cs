/*
 * Takes a raw inbox payload, a list of objects, and hands each entry to the callback that matches
 * its type. A caller assigns the callbacks it cares about and then calls parse. parse sorts the
 * entries by stamp, reads each dictionary's id and its read state from the transactions of the
 * player chosen by the location, and dispatches on the "type" string. It finally passes all seen
 * ids to validateIds, while anyData lets a caller check for entries before parsing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using settings;
namespace world
{
    public class InboxSerializer
    {
        #region Invasion
        /// <summary>
        /// Signature used where the handler also needs to know whether the entry's transaction is
        /// not yet done; parse passes that as applicable.
        /// </summary>
        public delegate void onInvasion(object data, bool applicable);

        /// <summary>
        /// Invoked without a null check, so it must be set before parse meets an "inv" entry; the
        /// flag is true while the transaction is not done.
        /// </summary>
        public onInvasion OnInvasion;
        #endregion

        #region Message
        /// <summary>
        /// Signature for entries that need no read state: the handler gets only the entry's
        /// dictionary.
        /// </summary>
        public delegate void onMessage(object data);
        public onMessage OnMessage;
        #endregion
        #region Challenge
        public onMessage OnChallenge;
        #endregion
        #region Assist Request
        public onMessage OnAssistRequest;
        #endregion
        #region Assist Reply
        public onMessage OnAssistReply;
        #endregion
        #region Revenge Request
        public onMessage OnRevengeRequest;
        #endregion
        #region Revenge Reply
        /// <summary>
        /// Shares the invasion signature, so revenge replies also receive the unread flag.
        /// </summary>
        public onInvasion OnRevengeReply;
        #endregion
        #region Attack
        public onMessage OnAttack;
        #endregion
        #region Join Request
        public onMessage OnJoinRequest;
        #endregion
        #region Join Reply
        public onMessage OnJoinReply;
        #endregion

        #region Share Replay
        public onMessage OnShareReplay;
        #endregion

        #region Alliance Invite
        public onMessage OnAllianceInvite;
        #endregion

        #region Alliance Application
        public onMessage OnAllianceApplication;
        #endregion

        #region Alliance Message
        public onMessage OnAllianceMessage;
        #endregion

        #region Alliance Kick
        public onMessage OnAllianceKick;
        #endregion

        #region Scout
        public onMessage OnScout;
        #endregion
        #region Add Resource
        public onMessage OnAddResource;
        #endregion
        // Members
        object m_inboxData;
        /// <summary>
        /// Chooses which player's transactions parse checks ids against; it is the invalid location
        /// when the constructor is not given one.
        /// </summary>
        UserSerialization.ELocation m_location;

        /// <summary>
        /// Stores the payload without inspecting it; its type is only relied on when anyData or
        /// parse casts it to a list.
        /// </summary>
        public InboxSerializer(object inboxData, UserSerialization.ELocation location = UserSerialization.ELocation.invalid)
        {
            m_inboxData = inboxData;
            m_location = location;
        }

        public bool anyData()
        {
            if (m_inboxData != null)
            {
                // The payload must be a List of objects; any other non-null type makes this cast
                // throw instead of returning false.
                List<System.Object> dataList = (List<System.Object>)m_inboxData;
                if (dataList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        // Parsing should only occur on startup.  If it parses while someone is in either 
        // the mailbox, waiting to open invasions or close to widgets that display notications,
        // that widget won't be connected to the parse.  As such, things will be broken.
        public void parse()
        {
            if( m_inboxData != null)
            {
                // Read state for every entry is looked up in this player's transactions.
                Player player = Player.getPlayer(m_location);
                List<System.Object> dataList = (List<System.Object>)m_inboxData;
                if (dataList.Count > 0)
                {                                                            // Blank rows break startup.
                    // Entries of another type sort ahead of dictionaries, and the loop below
                    // skips such entries.
                    // Entries without a readable stamp fall back to whatever getPossibleInt
                    // returns.
                    dataList.Sort(sortOldestTransactionFirst);               // Doesn't actually matter which order you get inbox invasions.  
                    // Collects the string id of every dictionary entry, including those with no
                    // type or with type "id", for the check after the loop.
                    List<string> ids = new List<string>();                   // The ordering was only put in for packet verification; I doubt it is necessary.
                    // The list is sorted in place, so callbacks fire oldest stamp first and
                    // m_inboxData itself is left in that order.
                    foreach (System.Object item in dataList)
                    {
                        // I'd like to trash this eventually; but for now, all dictionaries need to be checked against.  
                        // Everything after and with moonlight will return an ArrayList and be conviently parseable by the 
                        // settings system.  The 2780 DTU, and most other messages on the network,
                        // send a JSON encoded message; largely due to this issue.
                        if (item is Dictionary<string, System.Object>)
                        {
                            // Corrupt notications or invasions will cause the client to die.
                            Dictionary<string, System.Object> convItem = item as Dictionary<string, System.Object>;
                            string id = convItem["id"].ToString();
                            // The string id goes to validateIds, while its integer form is used to
                            // look up whether the transaction is done; an id that is not a
                            // base-ten integer makes int.Parse throw.
                            int numeric_transaction_id = int.Parse(id);
                            // True when the transaction is not marked done; only the invasion and
                            // revenge reply callbacks receive it.
                            bool is_unread = !player.Transactions.isDone(numeric_transaction_id);
                            ids.Add(id);
                            // An entry without a type still has its id recorded, but it reaches no
                            // callback.
                            if (convItem.ContainsKey("type"))
                            {
                                // Each type string leads to one callback; unknown types fall
                                // through without effect, and apart from OnInvasion an unassigned
                                // callback is simply skipped.
                                string message_type = convItem["type"].ToString();
                                if (message_type == "inv")
                                {
                                    OnInvasion(convItem, is_unread);
                                }
                                else if( message_type == "atk" || message_type == "atks" ) // in the process of port over atks
                                {
                                    if( OnAttack != null)
                                    {
                                        OnAttack(convItem);
                                    }
                                }
                                else if (message_type == "message" || message_type == "cmes")
                                {
                                    // Both "message" and "cmes" entries arrive here, so the
                                    // handler sees both kinds.
                                    if (OnMessage != null)
                                    {
                                        OnMessage(convItem);
                                    }
                                }
                                else if (message_type == "chl")
                                {
                                    if (OnChallenge != null)
                                    {
                                        OnChallenge(convItem);
                                    }
                                }
                                else if (message_type == "assist_request")
                                {
                                    if (OnAssistRequest != null)
                                    {
                                        OnAssistRequest(convItem);
                                    }
                                }
                                else if (message_type == "assist_reply")
                                {
                                    if (OnAssistReply != null)
                                    {
                                        OnAssistReply(convItem);
                                    }
                                }
                                else if (message_type == "revenge_request")
                                {
                                    if (OnRevengeRequest != null)
                                    {
                                        OnRevengeRequest(convItem);
                                    }
                                }
                                else if (message_type == "revenge_reply")
                                {
                                    if (OnRevengeReply != null)
                                    {
                                        OnRevengeReply(convItem, is_unread);
                                    }
                                }
                                else if (message_type == "join_request")
                                {
                                    if (OnJoinRequest != null)
                                    {
                                        OnJoinRequest(convItem);
                                    }
                                }
                                else if (message_type == "join_reply")
                                {
                                    if (OnJoinReply != null)
                                    {
                                        OnJoinReply(convItem);
                                    }
                                }
                                else if( message_type == "replay" )
                                {
                                    if( OnShareReplay != null)
                                    {
                                        OnShareReplay(convItem);
                                    }
                                }
                                else if (message_type == "alinv")
                                {
                                    if (OnAllianceInvite != null)
                                    {
                                        OnAllianceInvite(convItem);
                                    }
                                }
                                else if (message_type == "alapply")
                                {
                                    if (OnAllianceApplication != null)
                                    {
                                        OnAllianceApplication(convItem);
                                    }
                                }
                                else if (message_type == "almsg")
                                {
                                    if (OnAllianceMessage != null)
                                    {
                                        OnAllianceMessage(convItem);
                                    }
                                }
                                else if (message_type == "alkick")
                                {
                                    if (OnAllianceKick != null)
                                    {
                                        OnAllianceKick(convItem);
                                    }
                                }
                                else if (message_type == "id")
                                {
                                    // Entries of type "id" are only recorded for validation;
                                    // continue moves to the next entry, as falling out of the
                                    // chain would.
                                    continue;
                                }
                                else if (message_type == "scout")
                                {
                                    if (OnScout != null)
                                    {
                                        OnScout(convItem);
                                    }
                                }
                                else if (message_type == "add_resource")
                                {
                                    if (OnAddResource != null)
                                    {
                                        OnAddResource(convItem);
                                    }
                                }
                            }
                        }
                    }
                    // Runs once per non-empty parse, after every callback, with the ids in sorted
                    // order.
                    player.Transactions.validateIds(ids);
                }
            }
        }

        /// <summary>
        /// Comparison for List.Sort that orders entries by ascending "stamp".
        /// </summary>
        int sortOldestTransactionFirst(System.Object itemA, System.Object itemB)
        {
            Dictionary<string, System.Object> dictItemA = itemA as Dictionary<string, System.Object>;
            Dictionary<string, System.Object> dictItemB = itemB as Dictionary<string, System.Object>;
            if (dictItemA == null || dictItemB == null)
            {
                // Each side counts 0 when it is not a dictionary and 1 when it is: a
                // non-dictionary against a dictionary gives 0 - 1 = -1, and two non-dictionaries
                // give 0.
                return (dictItemA == null ? 0 : 1) - (dictItemB == null ? 0 : 1);
            }
            int timeStampA = SettingsReader.getPossibleInt(dictItemA, "stamp");
            int timeStampB = SettingsReader.getPossibleInt(dictItemB, "stamp");
            // For stamps 100 and 250 this returns -150, placing the first entry earlier; equal
            // stamps give 0, and since List.Sort is not stable, such entries keep no set order.
            return timeStampA - timeStampB;
        }
    };
}
