/*
 * Plays mission voice messages on an AudioSource that it adds to its own object, subscribing in
 * Awake and unsubscribing in OnDestroy. Each new message stops the current one and may be preceded
 * by the messageStart clip.
 */
using JALNERO.Core.GameState;
using JALNERO.Core.Events;
using JALNERO.Core.Events.Args;
using JALNERO.Core.Supervisor;
using UnityEngine;

namespace JALNERO.Core.Tactical
{
    public class VOPlayer : MonoBehaviour
    {
        public AudioClip messageStart;

        private AudioSource radioAudio;

        FactionStates factionStates;

        private const float messageEndDelay = 6f;

        public void Awake()
        {
            SupervisorService supervisor = Service<SupervisorService>.GetInstance();

            factionStates = supervisor.match.state.factionStates;
            
            supervisor.events.MissionMessageAudio += playMissionMessage;
            radioAudio = gameObject.AddComponent<AudioSource>();
        }
        
        public void OnDestroy()
        {
            Service<SupervisorService>.GetInstance().events.MissionMessageAudio -= playMissionMessage;
        }
        
        void playMissionMessage(object sender, TutorialMessageArgs e)
        {

        }
        
        private string lastMessageSource = "";
        
        float lastMessageEnded = 0;
        void playMissionMessage(object sender, MessageAudioArgs e)
        {
            bool needDelay = false;

            radioAudio.Stop();
            // The start clip plays when the speaker changes or when more than 6 unscaled seconds
            // have passed since the last message ended. For example, with the same speaker, a last
            // end at 10 and a new message at 14, the gap is 4, so no clip plays.
            if (lastMessageSource != e.sourceInfo || Time.unscaledTime - lastMessageEnded > messageEndDelay)
            {

                if (messageStart != null)
                {
                    radioAudio.PlayOneShot(messageStart);
                    needDelay = true;
                }

            }

            lastMessageSource = e.sourceInfo;
                
            if (e.audioFile != null)
            {
                if (needDelay)
                {
                    // Waits half a second so that the message follows the start clip instead of
                    // overlapping it.
                    LeanTween.delayedCall(0.5f, delegate
                    {
                        radioAudio.PlayOneShot(e.audioFile);
                    });
                }
                else
                {
                    radioAudio.PlayOneShot(e.audioFile);
                }

                // Unscaled time keeps the gap check independent of time scale; when there is no
                // clip, the end is set 6 seconds ahead.
                lastMessageEnded = Time.unscaledTime + e.audioFile.length;
                
            } else {
                lastMessageEnded = Time.unscaledTime + messageEndDelay;
            }
        }
    }
}
