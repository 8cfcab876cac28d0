/*
 * Plays named background tracks through one AudioSource, starting "ambienceSF" after a delay and
 * looping the current clip when it ends. PlayTrack switches tracks, fading the volume out over one
 * second if something is playing, while AddNextTrack queues a clip to start after the current one
 * finishes. nextTrackIsBeingPrepped marks a pending switch so Update does not restart or advance
 * playback in the meantime.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.DF.Core.Tactical
{
    public class MusicPlayer : MonoBehaviour
    {
        public float autoplayDelay = 1f;

        public AudioClip currentTrack;
        public AudioClip nextTrack;

        public AudioSource audioSource;
        public List<MusicTrack> tracks;

        private float createdAt;
        private bool nextTrackIsBeingPrepped;

        [System.Serializable]
        public class MusicTrack
        {
            public AudioClip file;
            public string name = "";
        }

        public void Start()
        {
            createdAt = Time.time;
        }

        public void Update()
        {
            // Retries every frame once the delay has passed until a track plays, so a missing
            // "ambienceSF" entry keeps the lookup running.
            if(currentTrack == null && Time.time > autoplayDelay + createdAt)
            {
                PlayTrack("ambienceSF");
            }

            if ( currentTrack != null && audioSource.isPlaying == false && !nextTrackIsBeingPrepped)
            {
                // With nothing queued the finished clip simply restarts, which loops it.
                if(nextTrack == null)
                {
                    audioSource.Play();

                }
                else
                {
                    PlayNext();
                }
            }
        }

        public void AddNextTrack(string trackName)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                // Case-insensitive match; with duplicate names the last one in the list wins.
                if (tracks[i].name.ToLower() == trackName.ToLower())
                {
                    nextTrack = tracks[i].file;
                }
            }
        }

        public void PlayTrack(string trackName)
        {
            // Cleared first so an unknown name leaves nothing queued and the method does nothing
            // further.
            nextTrack = null;
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].name.ToLower() == trackName.ToLower())
                {
                    nextTrack = tracks[i].file;
                }
            }

            if (nextTrack != null)
            {
                // A fade already under way will play the track chosen here when it ends.
                if (nextTrackIsBeingPrepped)
                {
                    return;
                }
                if (audioSource.isPlaying == true)
                {
                    nextTrackIsBeingPrepped = true;
                    // Fades from 1 to 0 over 1 second, then switches; PlayNext restores the volume
                    // to 1.
                    LeanTween.value(1f, 0f, 1f).setOnUpdate((float value) =>
                    {
                        if(audioSource != null)
                        {
                            audioSource.volume = value;
                        }
                    }).setOnComplete(() =>
                   {
                       PlayNext();
                   });
                }
                else
                {
                    nextTrackIsBeingPrepped = true;
                    PlayNext();
                }
            }
        }

        private void PlayNext()
        {
            if (audioSource != null)
            {
                audioSource.clip = nextTrack;
                audioSource.Play();
                audioSource.volume = 1f;
                currentTrack = nextTrack;
                nextTrack = null;
                nextTrackIsBeingPrepped = false;
            }
        }

    }
}
