/*
 * Keeps the music and sound-effect volumes in static fields backed by PlayerPrefs. Init loads both
 * values. SetOption stores a value under its key, updates the matching field and sends the effects
 * volume to NGUITools.
 */
using UnityEngine;
using System;
using net;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using MiniJSON;

using math = System.Math;
using SystemInfo = UnityEngine.SystemInfo;
using utils;

namespace global
{
	public class Options
	{
		public const string OPTIONS_MUSIC = "options_music";
		public const string OPTIONS_SFX = "options_sfx";
		
		public static float MusicVolume = 1.0f;
		public static float SFXVolume = 1.0f;
		
		public static void Init()
		{
			MusicVolume = getVal(OPTIONS_MUSIC);
			SFXVolume = getVal(OPTIONS_SFX);
		}
		
		public static void SetOption(string key, float val)
		{
			if (key == OPTIONS_MUSIC)
			{
				MusicVolume = val;
			}
			else if (key == OPTIONS_SFX)
			{
				SFXVolume = val;
				NGUITools.soundVolume = SFXVolume;
			}
			
			PlayerPrefs.SetFloat(key, val);
		}
		
		private static float getVal(string key)
		{
			// float.MaxValue marks a missing key, which reads as 1. Stored values of zero or below
			// read as 0, so -0.5 becomes 0.
			float ret = PlayerPrefs.GetFloat(key, float.MaxValue);
			if (ret == float.MaxValue) return 1.0f;
			if (ret > 0) return ret;
			return 0.0f;
		}
	}
}
