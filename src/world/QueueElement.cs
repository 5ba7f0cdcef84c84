/*
 * Builds the rows of the power build queue. Each subclass only picks a prefab path, and the shared
 * constructor creates the row under the parent, then fills in its name and icon when a template is
 * given.
 */
using UnityEngine;
using settings;
using utils;

namespace world
{
    // One slot of the power build queue shown under parent: a row made from the queue prefab,
    // with the power's icon and name, in the state its subclass names.
    public class QueueElement
    {
        protected GameObject m_object;
        protected PowerTemplate m_template;
        protected int m_id;

        public QueueElement(Transform parent, PowerTemplate template, int id, string prefab)
        {
            m_template = template;
            m_id = id;
            m_object = NGUIUtils.Create(prefab);
            m_object.transform.parent = parent;
            // Setting transform.parent keeps the prefab's world placement, so zero local position
            // and unit scale are set again to seat the row at the parent's origin and size.
            m_object.transform.localPosition = Vector3.zero;
            m_object.transform.localScale = Vector3.one;
            // A null template, as the empty slot passes with id -1, leaves the prefab's own object
            // name, label and icon unchanged.
            if (template != null)
            {
                m_object.name = prefab + " " + id;
                NGUIUtils.setLabel(m_object, "Label Name", Localizer.lookup(template.Name));
                UISprite icon = m_object.getWidget<UISprite>("Sprite Icon");
                if (icon != null) icon.spriteName = template.Icon;
            }
        }
    }

    public class BuildingQueueElement : QueueElement
    {
        public BuildingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Powers/QueueBuilding") { }
    }

    public class ReadyQueueElement : QueueElement
    {
        public ReadyQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Powers/QueueReady") { }
    }

    public class WaitingQueueElement : QueueElement
    {
        public WaitingQueueElement(Transform parent, PowerTemplate template, int id) : base(parent, template, id, "UI/Powers/QueueWaiting") { }
    }

    public class EmptyQueueElement : QueueElement
    {
        public EmptyQueueElement(Transform parent) : base(parent, null, -1, "UI/Powers/QueueEmpty") { }
    }
}
