using System.Collections.Generic;
using UnityEngine;

namespace settings
{
	// Quality profiles, config["qualitySettings"]["Profiles"], best first: GetProfile picks the
	// first one whose MinMemory (megabytes) the device has, else the last.
	public class QualitySettings : SettingsReader
	{
		public class Profile
		{
			public string Name;
			public int MinMemory;
			public bool UseAntiAliasing;
			public int AudioChannels;
			public bool UseDynamicDecals;
			public bool UseStaticDecals;
			public bool UseHighDetailShaders;
			public bool UseHighMemoryTextures;

			// Makes this the profile in force.
			public void Set()
			{
				s_current = this;
			}
		}

		private static List<Profile> s_profiles = new List<Profile>();
		private static Profile s_current;

		public static void Init(Dictionary<string, object> config)
		{
			Dictionary<string, object> section = getSection(config, "qualitySettings");
			s_profiles = new List<Profile>();
			s_current = null;
			List<object> profiles = section["Profiles"] as List<object>;
			foreach (object o in profiles)
			{
				Dictionary<string, object> data = (Dictionary<string, object>)o;
				Profile p = new Profile();
				p.Name = getPossibleString(data, "Name");
				p.MinMemory = getPossibleInt(data, "MinMemory");
				p.UseAntiAliasing = getPossibleBool(data, "UseAntiAliasing");
				p.AudioChannels = getPossibleInt(data, "AudioChannels");
				p.UseDynamicDecals = getPossibleBool(data, "UseDynamicDecals");
				p.UseStaticDecals = getPossibleBool(data, "UseStaticDecals");
				p.UseHighDetailShaders = getPossibleBool(data, "UseHighDetailShaders");
				p.UseHighMemoryTextures = getPossibleBool(data, "UseHighMemoryTextures");
				s_profiles.Add(p);
			}
		}

		// The profile set last, else the one this device's memory calls for; null with no profiles.
		public static Profile GetProfile()
		{
			if (s_current != null) return s_current;
			foreach (Profile p in s_profiles)
			{
				if (SystemInfo.systemMemorySize >= p.MinMemory) return p;
			}
			return s_profiles.Count > 0 ? s_profiles[s_profiles.Count - 1] : null;
		}
	}
}
