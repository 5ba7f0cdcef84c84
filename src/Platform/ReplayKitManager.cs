/*
 * Implements the video-recording plugin interface with fixed answers: never available, recording
 * or launching immediately, but it allows microphone toggling. Start and stop do nothing.
 */
using UnityEngine;

namespace Platform
{
	public class ReplayKitManager : IRecordVideoPlugin
	{



		public ReplayKitManager ()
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
			return true;
		}


		public bool shouldLaunchImmediately()
		{
			return false;
		}



		public void startRecording(bool microphone)
		{
		}


		public void stopRecording()
		{
		}

	}
}
