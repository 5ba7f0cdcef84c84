/*
 * A settings reader that defines resource index constants, from RESOURCE_RATING at -2 up to
 * RESOURCE_COUNT at 3. It also has a private init that casts a non-null blob to a string-keyed
 * dictionary.
 */
using System.Collections.Generic;

using Mathf = UnityEngine.Mathf;
using settings;

namespace world
{
	public class LevelOpponents : SettingsReader
	{
		public const string LEVEL_OPPONENT = "lvlp";
        public const int RESOURCE_RATING = -2;
        public const int RESOURCE_XP = -1;
        public const int RESOURCE_PHAZON = 0;
        public const int RESOURCE_CREDITS = 1;
        public const int RESOURCE_INFLUENCE = 2;
        public const int RESOURCE_COUNT = 3;

        private static Dictionary<string, object> playerData;
		
		public LevelOpponents ()
		{
		}
		
		private void init(object blob)
		{
			bool dirty = true;

			if (blob != null)
            {
                // A blob of any other type makes this cast throw InvalidCastException.
                Dictionary<string, object> oppData = (Dictionary<string, object>)blob;
            }
		}
	}
}
