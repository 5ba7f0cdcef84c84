/*
 * Contract for a video recorder: availability, recording state, microphone options and start/stop.
 */
using UnityEngine;

namespace Platform
{
	internal interface IRecordVideoPlugin
	{
		bool isAvailable();
		bool isRecording();

		bool canToggleMicrophone();
		bool shouldLaunchImmediately();

		void startRecording(bool microphone = true);
		void stopRecording();
	}
}
