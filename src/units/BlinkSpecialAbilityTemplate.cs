/*
 * Holds the settings specific to the Blink ability. init reads them, after the base settings, from
 * the "Blink" sub-dictionary of the ability entry: effect names, the three phase timeouts, self
 * damage and the blocking Radius.
 */
using combat;
using Engine;
using System.Collections.Generic;
using settings;

namespace units
{
    public class BlinkSpecialAbilityTemplate : SpecialAbilityTemplate
    {
        public string SourceFX;
        public string DestFX;
        public string SmallTargetHitFX;
        public string LargeTargetHitFX;

        public float PreTimeout;
        public float BlinkTimeout;
        public float PostTimeout;
        public float SelfDamage;
        public float Radius;

        public BlinkSpecialAbilityTemplate()
        {

        }

        protected override void init(Dictionary<string, object> specialAbility)
        {
            base.init(specialAbility);

            // The ability entry must contain a "Blink" key, because the Dictionary indexer throws
            // when the key is missing.
            Dictionary<string, object> blink = (Dictionary<string, object>)specialAbility["Blink"];
            SourceFX = SettingsReader.getPossibleString(blink, "SourceFX");
            DestFX = SettingsReader.getPossibleString(blink, "DestFX");
            SmallTargetHitFX = SettingsReader.getPossibleString(blink, "SmallTargetHitFX");
            LargeTargetHitFX = SettingsReader.getPossibleString(blink, "LargeTargetHitFX");

            PreTimeout = SettingsReader.getPossibleFloat(blink, "PreTimeout");
            BlinkTimeout = SettingsReader.getPossibleFloat(blink, "BlinkTimeout");
            PostTimeout = SettingsReader.getPossibleFloat(blink, "PostTimeout");
            SelfDamage = SettingsReader.getPossibleFloat(blink, "SelfDamage");
            Radius = SettingsReader.getPossibleFloat(blink, "Radius");
        }
    }
}
