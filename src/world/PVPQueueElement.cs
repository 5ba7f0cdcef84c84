/*
 * Gives each state of a power queue slot on the combat screen its own subclass, each passing
 * QueueElement the prefab path for that state; the empty slot passes no template and -1 as its id.
 */
using UnityEngine;
using settings;

namespace world
{
    // The power queue slot as the combat (PVP) screen shows it: the same rows from the combat prefabs.
    public class PVPQueueElement : QueueElement
    {
        /// <summary>
        /// The prefab path decides the row's look; the subclasses below fix it per state, so a
        /// caller picks a state by the class it constructs.
        /// </summary>
        public PVPQueueElement(Transform parent, PowerTemplate template, int id, string prefab) : base(parent, template, id, prefab) { }
    }

    public class PVPBuildingQueueElement : PVPQueueElement
    {
        public PVPBuildingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Combat/PowerQueueBuilding") { }
    }

    public class PVPReadyQueueElement : PVPQueueElement
    {
        public PVPReadyQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Combat/PowerQueueReady") { }
    }

    public class PVPWaitingQueueElement : PVPQueueElement
    {
        public PVPWaitingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Combat/PowerQueueWaiting") { }
    }

    public class PVPEmptyQueueElement : PVPQueueElement
    {
        public PVPEmptyQueueElement(Transform parent) : base(parent, null, -1, "UI/Combat/PowerQueueEmpty") { }
    }
}
