/*
 * Shared holder for the system and temporary options. It loads the tactical audio mixer from
 * Resources on first request and caches it.
 */
using UnityEngine;
using JALNERO.Core;
using UnityEngine.Audio;

namespace JALNERO.Sys {
	public class OptionsService : Service<OptionsService>
	{
		public SystemOptions systemOptions;
		public SystemOptions tempOptions;

		private AudioMixer audioMixer;
		public AudioMixer getAudioMixer()
		{
			if (audioMixer == null)
			{
				audioMixer = Resources.Load<AudioMixer>("TacticalAudioMix");
			}
			return audioMixer;
		}
	}
}
