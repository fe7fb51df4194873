/*
 * Plays the menu click effects and cycles three music tracks in order, with a pause between
 * tracks, while the game holds the media player. Initialise must run first. It loads the click
 * sounds, keeps the ContentManager for later track loads and sets the volume to half. CheckMusic
 * is called repeatedly with elapsed milliseconds and starts a track whenever there is no instance
 * yet, or the current one has stopped and its gap has run out. The volume methods change one
 * shared level, which each new track picks up and which is also pushed to the current track.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Jigsaw
{
    public class AudioManager
    {
        SoundEffect lightclicksound;
        SoundEffect heavyclicksound;
        SoundEffect noclicksound;

        SoundEffect music;
        SoundEffectInstance musicinstance;
        /// <summary>
        /// Milliseconds left before the next track may load. It is set to 2000 after each Play and
        /// only counts down on calls where the track is not playing, so it acts as a gap after a
        /// track ends.
        /// </summary>
        int musicdelay;
        /// <summary>
        /// Track to load next, from 0 to 2; 0 and any unexpected value fall to the default case and
        /// load Track1.
        /// </summary>
        int musicindex;

        ContentManager contentcontroller;

        /// <summary>
        /// Music level from 0.0 to 1.0; Volume reports it on a 0 to 100 scale, so the starting 0.5
        /// reads as 50.
        /// </summary>
        float volume;
        public float Volume { get { return volume * 100.0f; } }

        public void Initialise(ContentManager content)
        {
            lightclicksound = content.Load<SoundEffect>("SoundEffects/LightClick");
            heavyclicksound = content.Load<SoundEffect>("SoundEffects/HeavyClick");

            noclicksound = content.Load<SoundEffect>("SoundEffects/NoClick");
            contentcontroller = content;

            volume = 0.5f;
        }

        // Checks if music needs to be played
        public void CheckMusic(int timems)
        {
            bool loadsound = false;

            // We have control over music...
            if (MediaPlayer.GameHasControl)
            {
                if (musicinstance != null)
                {
                    if (musicinstance.State != SoundState.Playing)
                    {
                        // Music hasn't started yet, delay loading next track for a certain period of time...
                        if (musicdelay > 0)
                            musicdelay -= timems;
                        else
                        {
                            // Clear up any existing music track...
                            if ((music != null) || (musicinstance != null))
                            {
                                music = null;
                                musicinstance = null;
                                GC.Collect();
                            }

                            loadsound = true;
                        }
                    }
                }
                else
                    loadsound = true;

                // Load the sound up...
                if (loadsound)
                {
                    // Load the appropriate sound...
                    switch (musicindex)
                    {
                        default:
                        music = contentcontroller.Load<SoundEffect>("Music/Track1");
                        break;

                        case 1:
                        music = contentcontroller.Load<SoundEffect>("Music/Track2");
                        break;

                        case 2:
                        music = contentcontroller.Load<SoundEffect>("Music/Track3");
                        break;
                    }

                    musicinstance = music.CreateInstance();

                    musicinstance.IsLooped = false;
                    musicinstance.Volume = volume;

                    musicinstance.Play();

                    musicindex++;

                    // After Track3 (index 2) is started, the index wraps so Track1 follows it.
                    if (musicindex > 2)
                        musicindex = 0;

                    // Delay 2 seconds until next track is loaded...
                    musicdelay = 2000;
                }
            }
            else
            {
                // When the game does not have the media player, a playing track is stopped and the
                // cycle is reset. Once control returns, the stopped instance with a zero delay
                // makes the next call load Track1 again.
                if ((musicinstance != null) && (musicinstance.State == SoundState.Playing))
                {
                    musicinstance.Stop();
                    musicdelay = 0;
                    musicindex = 0;
                }
            }
        }

        public void IncreaseVolume()
        {
            volume += 0.1f;

            // Steps are 0.1 each, clamped so that repeated presses stop at 1.0.
            if (volume > 1.0f)
                volume = 1.0f;

            if (musicinstance != null)
                musicinstance.Volume = volume;
        }

        public void DecreaseVolume()
        {
            volume -= 0.1f;

            if (volume < 0.0f)
                volume = 0.0f;

            if (musicinstance != null)
                musicinstance.Volume = volume;
        }

        public void PlayLightClick()
        {
            // Effects stay silent while the game lacks control of the media player, the same check
            // that gates the music.
            if (MediaPlayer.GameHasControl)
                lightclicksound.Play();
        }

        public void PlayHeavyClick()
        {
            if (MediaPlayer.GameHasControl)
                heavyclicksound.Play();
        }

        public void PlayNoClick()
        {
            if (MediaPlayer.GameHasControl)
                noclicksound.Play();
        }
    }
}
