using UnityEngine;

namespace metaMap
{
    // How a sector of the meta map is drawn: the outline colours of its states.
    public class SectorState
    {
        public static readonly Color OWNED_OUTLINE = new Color(0.2f, 0.75f, 1f, 1f);
    }
}
