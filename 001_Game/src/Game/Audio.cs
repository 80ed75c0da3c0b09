/*
 * Plays game sounds through one shared mixing engine and caches one Sound record per name. getsnd
 * creates and stores a record on first use, linking it to sounds/<name>.mp3 when that file exists,
 * and Play, Stop and the random pickers all go through it. Sound.play starts a player on the
 * engine; that player's playing flag, updated as the mixer reads from it, drives MusicPlaying and
 * StopMusic. Rnd keeps one current sound per channel index and rotates through rarely played
 * candidates. Init has to run before its sounds play for their volume and looping settings to take
 * effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;

namespace Game
{
    static class Audio
    {
        /// <summary>
        /// set_vol, Play, PlayRnd and Rnd return early when this is null.
        /// </summary>
        static AudioPlaybackEngine engine = new AudioPlaybackEngine(32000, 2);
        static bool snd_on = true;
        static int snd_vol = 50;

        static void set_vol()
        {
            if (engine == null)
                return;

            // Maps the 0–100 setting onto the engine's gain, so 50 gives 0.5; turning sound off
            // sets the gain to 0 but keeps the stored level.
            if (snd_on)
                engine.volume = 0.01f * snd_vol;
            else
                engine.volume = 0.0f;
        }

        public static bool On
        {
            get { return snd_on; }
            set
            {
                snd_on = value;
                set_vol();
            }
        }

        public static int Volume
        {
            get { return snd_vol; }
            set
            {
                // Clamped to 0–100, so 150 stores 100 and -5 stores 0.
                snd_vol = Math.Max(0, Math.Min(100, value));
                set_vol();
            }
        }


        public class Sound
        {
            public string file;
            public int played;
            public DateTime last_played;
            public bool music;
            public SamplePlayer player;
            public CachedSound csound;
            public bool looping;
            public float volume = 1.0f;

            public bool valid { get { return file != null; } }
            public bool playing
            {
                get
                {
                    return player != null && player.playing;
                }
            }

            public void stop()
            {
                if (player != null)
                    player.stop = true;
            }

            public SamplePlayer play(bool fstop = true)
            {
                if (!valid)
                    return null;

                if (music)
                    Audio.StopMusic();

                // A volume other than 1 rebuilds the scaled CachedSound on every play. At volume 1
                // the file is streamed instead, and looping applies only to the cached path.
                if (volume != 1)
                    csound = new CachedSound(file, volume);

                if (csound == null)
                    player = engine.PlaySound(file) as SamplePlayer;
                else
                {
                    if (looping)
                        player = engine.PlaySoundLooping(csound) as SamplePlayer;
                    else
                        player = engine.PlaySound(csound) as SamplePlayer;
                }
                last_played = DateTime.Now;
                ++played;
                return player;
            }

            /// <summary>
            /// True for a sound that has never played; otherwise true once at least sec seconds
            /// have passed since its last start.
            /// </summary>
            public bool not_played(int sec)
            {
                if (played == 0)
                    return true;

                return (DateTime.Now - last_played).TotalSeconds >= sec;
            }
        }

        static Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
        /// <summary>
        /// Holds the current sound for each channel index used by Rnd.
        /// </summary>
        static Sound[] channels = new Sound[32];

        public static bool MusicPlaying
        {
            get
            {
                return sounds.Values.Any(s=>s.playing && s.music);
            }
        }

        public static void StopMusic()
        {
            sounds.Values.Where(s => s.playing && s.music).Run(s => s.stop());
        }

        static Sound getsnd(string fle)
        {
            var snd = sounds.Get(fle);
            string flename = fle;
            if (snd == null)
            {
                snd = new Sound();
                // A key counts as music if it equals "music" or its ToInt() is positive; starting
                // a music sound stops any other music that is playing.
                snd.music = flename == "music" || flename.ToInt() > 0;
                fle = "sounds/" + fle;
                // A missing file leaves file null, so the record is still cached but never plays.
                if (File.Exists(fle + ".mp3"))
                {
                    fle += ".mp3";
                    snd.file = fle;
                }

                sounds.Add(flename, snd);
            }

            return snd;
        }

        public static void Stop(string fle)
        {
            Sound snd = getsnd(fle);

            snd.stop();
        }

        public static Sound Play(string fle, bool fstop = false)
        {
            if (engine == null)
                return null;

            Sound snd = getsnd(fle);

            snd.play(fstop);
            
            return snd;
        }

        public static Sound PlayRnd(string fle, bool fstop = false)
        {
            if (engine == null)
                return null;

            Sound snd = getsnd(fle.MakeFlags(',').Rnd());

            snd.play(fstop);

            return snd;
        }

        public static Sound Rnd(int chn, string cnd)
        {
            return Rnd(chn, cnd.MakeFlags(','));
        }

        public static Sound Rnd(int chn, List<string> cnd)
        {
            if (engine == null)
                return null;

            if (MusicPlaying)
                return null;            
            
            // Once channel 2 holds a sound, later calls return that sound without playing
            // anything. Other channels keep their sound while it started less than 120 seconds
            // ago.
            if (chn == 2)
            {
                if (channels[2] != null)
                    return channels[2];
            }
            else
            {
                Sound spl = channels[chn];
                if (spl != null)
                    if (!spl.not_played(120))
                        return spl;
            }
            
            {
                // Candidates are those not started in the last 900 seconds, and one of the least
                // played is chosen at random. For example, play counts of 2, 0 and 0 for a, b and
                // c pick b or c.
                List<Sound> sl = cnd.
                    Select(s => getsnd(s)).
                    Where(s => s.not_played(900)).
                    ToList();

                if (!sl.Any())
                    return null;

                // Starting a sound for any other channel first stops the channel 2 sound.
                if(channels[2]!=null)
                    channels[2].stop();

                int mi = sl.Min(s => s.played);
                Sound ssl = sl.Where(s => s.played == mi).Rnd();
                if (ssl != null)
                {
                    channels[chn] = ssl;
                    channels[chn].play(true);

                    return ssl;
                }
            }

            return null;
        }

        public static void Init()
        {
            getsnd("potion").volume = 0.05f;
            getsnd("paper").volume = 0.05f;
            
            getsnd("city").volume = 0.025f;
            getsnd("city").looping = true;

            getsnd("wind").volume = 0.5f;
            getsnd("wind").looping = true;

            getsnd("rain").volume = 0.5f;
            getsnd("rain").looping = true;
        }
    }
}
