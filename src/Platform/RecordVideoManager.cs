/*
 * Supplies a shared video-recording plugin that is created lazily. The Plugin getter calls init on
 * first use, and init installs a RecordVideoMockup, which reports no availability and ignores
 * start and stop requests.
 */
using UnityEngine;

namespace Platform
{
	class RecordVideoManager
	{
		private static IRecordVideoPlugin m_plugin;

		public RecordVideoManager()
		{
		}

		public static IRecordVideoPlugin Plugin
		{
			get
			{
				if(m_plugin == null)
				{
					init();
				}
				return m_plugin;
			}
		} 

		/// <summary>
		/// Calling init again replaces any existing plugin with a new mockup.
		/// </summary>
		public static void init()
		{
			m_plugin = new RecordVideoMockup();
		}


	}

	class RecordVideoMockup : IRecordVideoPlugin 
	{

		public RecordVideoMockup()
		{

		}

		public bool isAvailable()
		{
			return false;
		}

		public bool isRecording()
		{
			return false;
		}

		public bool canToggleMicrophone()
		{
			return false;
		}
		
		public bool shouldLaunchImmediately()
		{
			return false;
		}
		
		public void startRecording(bool microphone = true)
		{
			
		}
		
		public void stopRecording()
		{
			
		}
	}
}
