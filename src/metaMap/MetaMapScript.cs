using System.Collections.Generic;
using settings;
using world;

namespace metaMap
{
    // The meta map scripts (config "metaMapScripts") of the home base: each runs its script, the
    // tutorial sequence of that name, once per device (kept in PlayerPrefs), when the player has
    // unlocked its sector (sectors unlock in order, so sector n is open once more than n are).
    // WorldInstance ticks them and drops them on leaving the base.
    public class MetaMapScript
    {
        private static List<MetaMapScript> s_scripts = null;

        private MetaMapScripts m_template;

        private MetaMapScript(MetaMapScripts template)
        {
            m_template = template;
        }

        public static void Update(float time)
        {
            if (s_scripts == null)
            {
                s_scripts = new List<MetaMapScript>();
                if (MetaMapScripts.Templates != null)
                {
                    foreach (MetaMapScripts template in MetaMapScripts.Templates.Values) s_scripts.Add(new MetaMapScript(template));
                }
            }
            MetaData metaData = MetaData.getMetaData(UserSerialization.ELocation.Home);
            if (metaData == null) return;
            foreach (MetaMapScript script in s_scripts.ToArray())
            {
                if (script.run(metaData)) s_scripts.Remove(script);
            }
        }

        public static void Dispose()
        {
            s_scripts = null;
        }

        // True once the script has run (or has nothing to run).
        private bool run(MetaData metaData)
        {
            string key = "metaMapScript_" + m_template.Id;
            if (UnityEngine.PlayerPrefs.HasKey(key)) return true;
            if (metaData.numUnlockedSectors() <= m_template.Sector) return false;
            UnityEngine.PlayerPrefs.SetInt(key, 1);
            TutorialSequences.SequenceTemplate sequence = TutorialSequences.SequenceTemplates == null ? null : TutorialSequences.getSequence(m_template.Script);
            if (sequence != null) sequence.execute(-1);
            return true;
        }
    }
}
