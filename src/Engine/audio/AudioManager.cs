/*
 * Init has to run before anything else, because Instance stays null until then. Effects and music
 * both go through find, which turns a name into a SoundTemplate. queue keeps one AudioSource per
 * caller id and reuses it, swapping in a new clip each time. Music volume is the product of the
 * template's volume, the music option and the dampening factor, and updateMusicVolume works it out
 * again whenever dampening changes or a track starts.
 */
using System.Collections.Generic;
using UnityEngine;
using settings;

namespace Engine.audio
{
    /// <summary>
    /// Plays the sounds of settings.SoundTemplate: one music source, and one effect source per
    /// caller id, at the volumes of global.Options.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private const float DAMPENED_MUSIC = 0.3f;

        private static AudioManager m_instance = null;

        private AudioSource m_music;
        private string m_musicName;
        private bool m_dampened = false;
        private Dictionary<int, AudioSource> m_sources = new Dictionary<int, AudioSource>();

        public static AudioManager Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Only the first call builds the object; later calls return at once. DontDestroyOnLoad
        /// keeps it, and so every source, alive across scene loads.
        /// </summary>
        public static void Init()
        {
            if (m_instance != null)
            {
                return;
            }
            GameObject obj = new GameObject("AudioManager");
            DontDestroyOnLoad(obj);
            m_instance = obj.AddComponent<AudioManager>();
            m_instance.m_music = obj.AddComponent<AudioSource>();
            m_instance.m_music.loop = true;
        }

        /// <summary>
        /// Does nothing before Init. Sources are stopped but kept, so queue reuses them later.
        /// </summary>
        public static void Halt()
        {
            if (m_instance == null)
            {
                return;
            }
            m_instance.m_music.Stop();
            foreach (AudioSource source in m_instance.m_sources.Values)
            {
                source.Stop();
            }
        }

        private static SoundTemplate find(string name)
        {
            SoundTemplate template = null;
            // A null name, a missing template table and an unknown name all log a warning and give
            // null, so callers play nothing.
            if (name == null || SoundTemplate.Templates == null || !SoundTemplate.Templates.TryGetValue(name, out template))
            {
                Debug.LogWarning("[AudioManager] no sound " + name);
                return null;
            }
            return template;
        }

        /// <summary>
        /// Callers that pass no id share the source for -1, so each new effect cuts off the one
        /// before.
        /// </summary>
        public void queue(string name, int id = -1)
        {
            SoundTemplate template = find(name);
            if (template == null)
            {
                return;
            }
            AudioSource source;
            if (!m_sources.TryGetValue(id, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                m_sources[id] = source;
            }
            source.clip = Resources.Load<AudioClip>(template.File);
            source.loop = template.Loop;
            // The effect volume is read once, at play time, so an option change does not reach an
            // effect already playing.
            source.volume = template.Volume * global.Options.SFXVolume;
            source.Play();
        }

        // Stops the effect playing on the source of caller id, if any.
        public void stop(int id)
        {
            AudioSource source;
            if (m_sources.TryGetValue(id, out source))
            {
                source.Stop();
            }
        }

        public void playMusic(string name)
        {
            SoundTemplate template = find(name);
            if (template == null)
            {
                return;
            }
            m_musicName = name;
            m_music.clip = Resources.Load<AudioClip>(template.File);
            updateMusicVolume();
            m_music.Play();
        }

        /// <summary>
        /// Restarts only for another name or a stopped track, so repeated calls leave the current
        /// music running.
        /// </summary>
        public void checkMusic(string name)
        {
            if (m_musicName != name || !m_music.isPlaying)
            {
                playMusic(name);
            }
        }

        public void dampenMusic(bool dampen)
        {
            m_dampened = dampen;
            updateMusicVolume();
        }

        public void undampenMusic()
        {
            dampenMusic(false);
        }

        public void updateMusicVolume()
        {
            SoundTemplate template = m_musicName != null ? find(m_musicName) : null;
            float volume = template != null ? template.Volume : 1f;
            // Example: template volume 0.8, music option 1 and dampened gives 0.8 × 1 × 0.3 =
            // 0.24.
            m_music.volume = volume * global.Options.MusicVolume * (m_dampened ? DAMPENED_MUSIC : 1f);
        }
    }
}
