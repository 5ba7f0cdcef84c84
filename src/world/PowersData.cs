/*
 * Keeps the queue of bought powers as a list of small dictionaries, moving each item through
 * waiting, building and ready states on server time. The list is held as an untyped object so load
 * and save hand the same structure to and from persistence; every method casts it back and reads
 * items through the private get helpers. startNext only promotes a waiting item when none is
 * building, and the add, stop and skip paths and updateTimers call it after each change. Each
 * local change is mirrored by an rpc.Player call, and UI queue elements are built from an item's
 * list position and state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using settings;
using UI;

namespace world
{
    public class PowersData
    {
        /// <summary>
        /// Snapshot filled by getStatus: State holds each item's state in list order, while Time
        /// and Percent describe the building item as remaining time and progress fraction.
        /// </summary>
        public class Status
        {
            public List<int> State;
            public long Time;
            public float Percent;
            
            public Status()
            {
                State = new List<int>();
            }
        }

        /// <summary>
        /// State codes are stored as ints under INDEX_STATE; the values are not in lifecycle order,
        /// so they are only compared for equality.
        /// </summary>
        public const int STATE_EMPTY = 0;
        public const int STATE_WAITING = 4;
        public const int STATE_BUILDING = 1;
        public const int STATE_READY = 2;

        /// <summary>
        /// Short keys used inside each item dictionary; INDEX_START_TIME is present only while an
        /// item waits or builds and is removed on completion.
        /// </summary>
        private const string INDEX_STATE = "s";
        private const string INDEX_TEMPLATE = "t";
        private const string INDEX_START_TIME = "st";
        private const string INDEX_ID = "i";
        /// <summary>
        /// Holds a List&lt;object&gt; of Dictionary&lt;string, object&gt; items, typed as object so
        /// load and save pass it through unchanged.
        /// </summary>
        private System.Object m_data;

        public PowersData()
        {
            m_data = new List<System.Object>();
        }

        /// <summary>
        /// Null input gives an empty queue; otherwise the given list is adopted by reference and
        /// pruned of items whose template id is not in PowerTemplates.
        /// </summary>
        public void load(System.Object data)
        {
            if (data == null)
            {
                m_data = new List<System.Object>();
            }
            else
            {
                m_data = data;
                removeInvalidItems();
            }
        }
        
        /// <summary>
        /// Returns the live list, so later changes to this queue show in the returned object.
        /// </summary>
        public System.Object save()
        {
            return m_data;
        }

        private void removeInvalidItems()
        {
            // Removals are collected first because removing from a List inside its own foreach
            // makes the enumerator throw InvalidOperationException.
            HashSet<System.Object> toRemove = new HashSet<object>();
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                string templateId = ((Dictionary<string, System.Object>) item)[INDEX_TEMPLATE].ToString();
                if (!PowerTemplate.PowerTemplates.ContainsKey(templateId))
                {
                    Logger.Crash("removing invalid power " + templateId);
                    toRemove.Add(item);
                }
            }

            foreach (System.Object item in toRemove)
            {
                ((List<System.Object>) m_data).Remove(item);
            }
        }

        /// <summary>
        /// Resets the snapshot, then records each item's state. For a building item with BuildTime
        /// 100 and 25 left, getRemainingTime sets Percent to 0.25 and the next step turns it into
        /// 0.75 progress. If more than one item were building, the last one in the list would set
        /// Time and Percent.
        /// </summary>
        public void getStatus(Status status)
        {
            status.State.Clear();
            status.Percent = 0;
            status.Time = 0;

            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                status.State.Add(state);
                if (state == STATE_BUILDING)
                {
                    int id = getId(item);
                    status.Time = getRemainingTime(id, ref status.Percent);
                    status.Percent = 1 - status.Percent;
                }
            }
        }

        /// <summary>
        /// Completes every building item whose end time has passed. The next item starts at the
        /// finished item's completion time rather than now, so elapsed time carries over: start 0,
        /// BuildTime 100, now 250 gives the next item a start time of 100. startNext only changes
        /// dictionary values, not the list, so the foreach stays valid, and a newly started item
        /// later in the list can be completed in the same pass.
        /// </summary>
        public void updateTimers()
        {
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_BUILDING)
                {
                    PowerTemplate template = getTemplate(item);
                    long startTime = getStartTime(item);
                    long now = utils.TimeUtils.getServerTime();
                    long completeTime = startTime + template.BuildTime;
                    if (now >= completeTime)
                    {
                        buildComplete(item, false);
                        startNext(completeTime);
                    }
                }
            }
        }

        /// <summary>
        /// True when at least one ready power's template has a MagneticRift; waiting and building
        /// items are ignored.
        /// </summary>
        public bool requiresCollision()
        {
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_READY)
                {
                    PowerTemplate template = getTemplate(item);
                    if (template.MagneticRift != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// New ids are one above the highest present, so an empty queue starts at 1. The item
        /// enters as waiting with the current time, the purchase is sent, and startNext then
        /// promotes the earliest waiting item if nothing is building, which may or may not be this
        /// one.
        /// </summary>
        public void addPower(PowerTemplate template)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            int maxId = getHighestId();
            int newId = maxId + 1;
            long startTime = utils.TimeUtils.getServerTime();
            Dictionary<string, System.Object> newItem;
            newItem = new Dictionary<string, System.Object>();
            newItem.Add(INDEX_STATE, STATE_WAITING);
            newItem.Add(INDEX_TEMPLATE, template.Id);
            newItem.Add(INDEX_START_TIME, startTime);
            newItem.Add(INDEX_ID, newId);
            ((List<System.Object>) m_data).Add(newItem);
            rpc.Player.buy_power(newId, player.resources(), template.Id, startTime);
            startNext(utils.TimeUtils.getServerTime());
        }

        /// <summary>
        /// Bypasses waiting and building: the item is ready at once, carries no start time, and
        /// startNext is not called.
        /// </summary>
        public void addPowerInstant(PowerTemplate template)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            int maxId = getHighestId();
            int newId = maxId + 1;
            Dictionary<string, System.Object> newItem;
            newItem = new Dictionary<string, System.Object>();
            newItem.Add(INDEX_STATE, STATE_READY);
            newItem.Add(INDEX_TEMPLATE, template.Id);
            newItem.Add(INDEX_ID, newId);
            ((List<System.Object>) m_data).Add(newItem);
            rpc.Player.buy_power_instant(newId, player.resources(), template.Id);
        }

        /// <summary>
        /// Same steps as addPower; the state read after startNext decides whether the returned UI
        /// element shows the new item as building or waiting.
        /// </summary>
        public QueueElement addToQueue(Transform parent, PowerTemplate template)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            int maxId = getHighestId();
            int newId = maxId + 1;
            long startTime = utils.TimeUtils.getServerTime();
            Dictionary<string, System.Object> newItem;
            newItem = new Dictionary<string, System.Object>();
            newItem.Add(INDEX_STATE, STATE_WAITING);
            newItem.Add(INDEX_TEMPLATE, template.Id);
            newItem.Add(INDEX_START_TIME, startTime);
            newItem.Add(INDEX_ID, newId);
            ((List<System.Object>) m_data).Add(newItem);
            rpc.Player.buy_power(newId, player.resources(), template.Id, startTime);
            startNext(utils.TimeUtils.getServerTime());
            int state = getState(newItem);
            if (state == STATE_BUILDING)
            {
                return new BuildingQueueElement(parent, template, newId);
            }
            else
            {
                return new WaitingQueueElement(parent, template, newId);
            }
        }

        /// <summary>
        /// Returns false as soon as any item is building, so a second build is never started here.
        /// Otherwise picks the waiting item with the smallest stored start time; the strict
        /// comparison keeps the earlier list entry on ties. Its start time is then overwritten with
        /// currentTime, which all remaining-time math uses from here on.
        /// </summary>
        public bool startNext(long currentTime)
        {
            System.Object nextItem = null;
            long nextStartTime = Int64.MaxValue;
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_BUILDING)
                {
                    return false;
                }
                else if (state == STATE_WAITING)
                {
                    long startTime = getStartTime(item);
                    if (startTime < nextStartTime)
                    {
                        nextItem = item;
                        nextStartTime = startTime;
                    }
                }
            }
            
            if (nextItem != null)
            {
                int id = getId(nextItem);
                ((Dictionary<string, System.Object>) nextItem)[INDEX_STATE] = STATE_BUILDING;
                ((Dictionary<string, System.Object>) nextItem)[INDEX_START_TIME] = currentTime;
                if (UIDispatcher.Instance.OnPowerStarted != null)
                {
                    UIDispatcher.Instance.OnPowerStarted(id);
                }
                rpc.Player.start_power(id, currentTime);
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Refund is the template cost scaled by the unbuilt fraction: waiting and ready items
        /// refund in full, building ones by remaining over BuildTime, rounded up. Cost 50 with
        /// BuildTime 200 and 60 left gives factor 0.3 and a refund of 15. Returns null for an
        /// unknown id.
        /// </summary>
        public int[] getRefund(int id)
        {
            System.Object item = getItem(id);
            if (item != null)
            {
                PowerTemplate template = getTemplate(item);
                int[] refund = template.PowerCost();
                int state = getState(item);
                float factor = 1;
                if (state == STATE_BUILDING)
                {
                    long remaining = getRemainingTime(item);
                    factor = remaining / (float) template.BuildTime;
                }

                // Only the first three cost entries are scaled, matching the three resource
                // indexes credited in stopBuild; zero entries stay zero.
                for (int i = 0; i < 3; ++i)
                {
                    if (refund[i] != 0)
                    {
                        refund[i] = Mathf.CeilToInt(refund[i] * factor);
                    }
                }
                
                return refund;
            }
            return null;
        }

        public void stopBuild(int id)
        {
            System.Object item = getItem(id);
            
            if (item==null)
            {
                Logger.Crash("null item id: " + id);
                return;
            }

            // The refund must be computed before removal, since getRefund finds the item by id in
            // the list.
            int[] refund = getRefund(id);
            
            if (((List<System.Object>) m_data).Remove(item))
            {
                long now = utils.TimeUtils.getServerTime();
                Player player = Player.getPlayer(UserSerialization.ELocation.Home);
                // Each resource index 0 to 2 is credited separately with the PowerRefund context,
                // then the new totals go to the server and the next waiting item may start at the
                // same time.
                for (int i = 0; i < 3; ++i)
                {
                    player.updateResources(i, refund[i], Player.EUpdateResourcesContext.PowerRefund, null);
                }
                rpc.Player.stop_power(id, player.resources(), now);
                startNext(now);
            }
            else
            {
                Logger.Crash("remove failed item id: " + id);
            }
        }

        /// <summary>
        /// Finishes an item at once as a paid skip (bribe true), which sends skip_powers instead of
        /// power_complete, then lets the queue move on.
        /// </summary>
        public void skipBuild(int id)
        {
            System.Object item = getItem(id);
            
            if (item==null)
            {
                Logger.Crash("null item id: " + id);
                return;
            }

            buildComplete(item, true);
            startNext(utils.TimeUtils.getServerTime());
        }

        /// <summary>
        /// Batch form of skipBuild: each item is announced to the UI before it turns ready, the
        /// same order buildComplete uses, and one skip_powers call covers every id. Each id must
        /// name an item present in the list.
        /// </summary>
        public void skip(List<int> ids)
        {
            foreach (int id in ids)
            {
                if (UIDispatcher.Instance.OnPowerComplete != null)
                {
                    UIDispatcher.Instance.OnPowerComplete(id);
                }
                System.Object item = getItem(id);
                ((Dictionary<string, System.Object>) item)[INDEX_STATE] = STATE_READY;
                ((Dictionary<string, System.Object>) item).Remove(INDEX_START_TIME);
            }
            
            rpc.Player.skip_powers(ids.ToArray(), Player.getPlayer(UserSerialization.ELocation.Home).resources());
            startNext(utils.TimeUtils.getServerTime());
        }

        /// <summary>
        /// Returns -1 for an unknown id and 0 once the build time has passed.
        /// </summary>
        public long getRemainingTime(int id)
        {
            System.Object item = getItem(id);
            if (item!=null)
            {
                return getRemainingTime(item);
            }
            return -1;
        }

        /// <summary>
        /// Returns the template's full build time, or 0 when the id or template is missing.
        /// </summary>
        public long getMatureTime(int id)
        {
            System.Object item = getItem(id);
            if (item!=null)
            {
                PowerTemplate template = getTemplate(item);
                if (template == null)
                    return 0;
                return template.BuildTime;
            }
            return 0;
        }
        
        /// <summary>
        /// Unlike getStatus, percent here is the fraction still remaining, not progress; it is left
        /// untouched for an unknown id, and the result is then 0.
        /// </summary>
        public long getRemainingTime(int id, ref float percent)
        {
            long remaining = 0;
            System.Object item = getItem(id);
            if (item!=null)
            {
                remaining = getRemainingTime(item);
                PowerTemplate template = getTemplate(item);
                percent = (float) remaining / template.BuildTime;
            }
            return remaining;
        }
        
        /// <summary>
        /// Sum of building time left plus the full BuildTime of each waiting item; ready items add
        /// nothing. One building item with 30 left and two waiting ones of 100 each give 230.
        /// </summary>
        public long getTotalRemainingTime()
        {
            long totalRm = 0;
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_BUILDING)
                {
                    totalRm += getRemainingTime(item);
                }
                else if (state == STATE_WAITING)
                {
                    PowerTemplate template = getTemplate(item);
                    totalRm += template.BuildTime;
                }
            }
            return totalRm;
        }

        /// <summary>
        /// With interactable set, timers are advanced first so builds that finished since the last
        /// update count as ready. One template is returned per ready item, so duplicates are
        /// possible.
        /// </summary>
        public List<PowerTemplate> getReadyTemplates(bool interactable)
        {
            if (interactable)
                updateTimers();
            List<PowerTemplate> ret = new List<PowerTemplate>();
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_READY)
                {
                    PowerTemplate template = getTemplate(item);
                    ret.Add(template);
                }
            }
            return ret;
        }

        /// <summary>
        /// index is a position in the list, not an item id. An index past the end, or an item whose
        /// state matches none of the three branches, yields an EmptyQueueElement.
        /// </summary>
        public QueueElement createQueueItem(Transform parent, int index)
        {
            int itemIndex = 0;
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                if (itemIndex == index)
                {
                    int state = getState(item);
                    PowerTemplate template = getTemplate(item);
                    int id = getId(item);

                    if (state == STATE_BUILDING)
                    {
                        return new BuildingQueueElement(parent, template, id);
                    }
                    else if (state == STATE_READY)
                    {
                        return new ReadyQueueElement(parent, template, id);
                    }
                    else if (state == STATE_WAITING)
                    {
                        return new WaitingQueueElement(parent, template, id);
                    }
                }
                
                ++itemIndex;
            }

            return new EmptyQueueElement(parent);
        }

        /// <summary>
        /// Same position lookup as createQueueItem, producing the PVP variants of the queue
        /// elements.
        /// </summary>
        public PVPQueueElement createPVPQueueItem(Transform parent, int index)
        {
            int itemIndex = 0;
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                if (itemIndex == index)
                {
                    int state = getState(item);
                    PowerTemplate template = getTemplate(item);
                    int id = getId(item);

                    if (state == STATE_BUILDING)
                    {
                        return new PVPBuildingQueueElement(parent, template, id);
                    }
                    else if (state == STATE_READY)
                    {
                        return new PVPReadyQueueElement(parent, template, id);
                    }
                    else if (state == STATE_WAITING)
                    {
                        return new PVPWaitingQueueElement(parent, template, id);
                    }
                }
                
                ++itemIndex;
            }

            return new PVPEmptyQueueElement(parent);
        }

        /// <summary>
        /// Removes a single ready item with that template id. The break is required because
        /// continuing the foreach after Remove would throw.
        /// </summary>
        public void used(string templateId)
        {
            foreach (object item in (List<System.Object>) m_data)
            {
                int state = getState(item);
                if (state == STATE_READY)
                {
                    PowerTemplate template = getTemplate(item);
                    if (template.Id == templateId)
                    {
                        ((List<System.Object>) m_data).Remove(item);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the item ready and drops its start time; bribe chooses between reporting a paid
        /// skip and a normal completion to the server.
        /// </summary>
        private void buildComplete(System.Object item, bool bribe)
        {
            int id = getId(item);
            if (UIDispatcher.Instance.OnPowerComplete != null)
            {
                UIDispatcher.Instance.OnPowerComplete(id); // call it first to initialize queue item before state changes to READY
            }
            ((Dictionary<string, System.Object>) item)[INDEX_STATE] = STATE_READY;
            ((Dictionary<string, System.Object>) item).Remove(INDEX_START_TIME);
            if (bribe)
            {
                rpc.Player.skip_powers(new int[] {id}, Player.getPlayer(UserSerialization.ELocation.Home).resources());
            }
            else
            {
                rpc.Player.power_complete(id);
            }
        }

        /// <summary>
        /// An item with no start time reads as started at 0, so it completes at BuildTime. The
        /// result never goes below 0.
        /// </summary>
        private long getRemainingTime(System.Object item)
        {
            PowerTemplate template = getTemplate(item);
            long startTime = getStartTime(item);
            long now = utils.TimeUtils.getServerTime();
            long completeTime = startTime + template.BuildTime;
            if (now >= completeTime)
            {
                return 0;
            }
            return completeTime - now;
        }
        
        /// <summary>
        /// Linear search by id; returns null when absent.
        /// </summary>
        private System.Object getItem(int id)
        {
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int itemId = getId(item);
                if (itemId == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for an empty list, so new ids start at 1.
        /// </summary>
        private int getHighestId()
        {
            int maxId = 0;
            foreach (System.Object item in (List<System.Object>) m_data)
            {
                int itemId = getId(item);
                if (itemId > maxId)
                {
                    maxId = itemId;
                }
            }
            return maxId;
        }

        /// <summary>
        /// Convert.ToInt32 accepts any boxed numeric type, so values read back from loaded data
        /// need not be boxed ints.
        /// </summary>
        private int getState(System.Object item)
        {
            return Convert.ToInt32(((Dictionary<string, System.Object>) item)[INDEX_STATE]);
        }
        
        private int getId(System.Object item)
        {
            return Convert.ToInt32(((Dictionary<string, System.Object>) item)[INDEX_ID]);
        }
        
        /// <summary>
        /// Maps the stored template id to its PowerTemplate, logging through Logger.Bomb before the
        /// lookup when the id is unknown.
        /// </summary>
        private PowerTemplate getTemplate(System.Object item)
        {
            string templateType = ((Dictionary<string, System.Object>) item)[INDEX_TEMPLATE].ToString();
            if (!PowerTemplate.PowerTemplates.ContainsKey(templateType))
            {
                Logger.Bomb(templateType);
            }
            return PowerTemplate.PowerTemplates[templateType];
        }
        
        /// <summary>
        /// Returns 0 when the key is missing, as it is for ready items.
        /// </summary>
        private long getStartTime(System.Object item)
        {
            if (((Dictionary<string, System.Object>) item).ContainsKey(INDEX_START_TIME))
            {
                return Convert.ToInt64(((Dictionary<string, System.Object>) item)[INDEX_START_TIME]);
            }
            else
            {
                return 0;
            }
        }
    }
}
