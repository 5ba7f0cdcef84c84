/*
 * Applies the graphics quality profile, picks the matching Unity quality level by name, then
 * starts audio and options. The public static flags hold global rendering and audio defaults.
 */
using settings;
using UnityEngine;

public class InitQualitySettings : utils.BatchJob
{
    public static int AudioChannels = 12;
    public static bool UseDynamicDecals = true;
    public static bool UseStaticDecals = true;
    public static bool UseHighDetailShaders = true;
    public static bool UseOrbHighDetail = true;
    public static bool UseHighMemoryTextures = true;
    public static bool UseHighMemoryRenderTextures = true;
    public static bool UseHighDetailSelection = true;
    public static bool UseAlternateLOS = false;

    /// <summary>
    /// Only SetMemoryThreshold sets the Low/High prefix; until it runs, the level name starts
    /// empty.
    /// </summary>
    private static int m_memoryThreshold = 1024;
    private static string m_qualityLevelString = string.Empty;
    
    public InitQualitySettings()
    {
        AddDependency(typeof(InitTemplates));
    }
    
    public override void Perform()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    
        settings.QualitySettings.Profile profile = settings.QualitySettings.GetProfile();
        
        if (profile != null)
        {
            profile.Set();

            // Appends to the prefix, so "High" with anti-aliasing becomes "HighAA".
            m_qualityLevelString += profile.UseAntiAliasing ? "AA" : string.Empty;

        }
        else
        {
        }

        Engine.audio.AudioManager.Init();

        // The level is looked up by name in UnityEngine.QualitySettings.names; Array.IndexOf
        // returns -1 when no level has that name.
        UnityEngine.QualitySettings.SetQualityLevel
        (
             System.Array.IndexOf( UnityEngine.QualitySettings.names, m_qualityLevelString )
        );
        
        @global.Options.Init();

        OnComplete();
    }

    public static void SetMemoryThreshold( int memoryThreshold )
    {
        m_memoryThreshold = memoryThreshold;
        
        // SystemInfo.systemMemorySize is in megabytes: with the default 1024, a device reporting
        // 768 gets "Low" and one reporting 2048 gets "High".
        m_qualityLevelString = m_memoryThreshold > SystemInfo.systemMemorySize ? "Low" : "High";    
    }
}
