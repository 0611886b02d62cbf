using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using LSNetwork.Config;
using LSNetwork.Core;
using GTA;
using GTA.Math;
using GTA.Native;

namespace LSNetwork.Systems
{
    /// <summary>
    /// Loud alarm lasting 10-15s. Prefers a random custom WAV dropped in <c>scripts/GHOSTLINE V/Audio/</c>, played via
    /// <c>SoundPlayer</c> at the configured volume. Only when no custom file can be played does it fall back to the
    /// native <c>Burglar_Bell</c> sound, released once the alarm ends.
    /// </summary>
    public static class AlarmSoundTracker
    {
        private sealed class Alarm
        {
            public int EndTime;
            public int NextTriggerTime;
            public int SoundId = -1;
            public SoundPlayer Player;
        }

        private static readonly Random Rnd = new Random();
        /// <summary>
        /// Resolved once from the game executable's folder; if that folder has no directory, the
        /// path is built from an empty base.
        /// </summary>
        private static readonly string KlaxonFolder = Path.Combine(Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) ?? "", "scripts", "GHOSTLINE V", "Audio");
        private const int RetriggerMs = 2000; // SoundPlayer plays its WAV once then goes silent until told to play again — re-trigger while the 10-15s alarm is active
        private static readonly List<Alarm> Active = new List<Alarm>();

        public static void Play(Vector3 pos)
        {
            // With audio disabled, neither a custom clip nor the native bell plays, and nothing is
            // tracked.
            if (!ModConfig.Instance.AudioEnabled) return;
            // The upper bound of Next is exclusive, so the alarm lasts 10000 to 15000 ms.
            Alarm a = new Alarm { EndTime = Game.GameTime + Rnd.Next(10000, 15001) };

            string clip = PickKlaxonClip();
            if (clip != null)
            {
                try
                {
                    // Any error while scaling, loading or playing the custom clip leaves Player
                    // null, which selects the native sound below.
                    Stream scaled = WavVolume.Scale(clip, ModConfig.Instance.AudioVolume);
                    SoundPlayer p = new SoundPlayer(scaled);
                    p.Load();
                    p.Play();
                    a.Player = p;
                    a.NextTriggerTime = Game.GameTime + RetriggerMs;
                }
                catch
                {
                    a.Player = null; // fall through to native siren below
                }
            }

            if (a.Player == null)
            {
                // The native sound needs its own id, which is released in Tick when the alarm
                // ends.
                a.SoundId = Function.Call<int>(Hash.GET_SOUND_ID);
                Function.Call(Hash.PLAY_SOUND_FROM_COORD, a.SoundId, "Burglar_Bell", pos.X, pos.Y, pos.Z, "Generic_Alarms", false, 0, false);
            }

            Active.Add(a);
        }

        private static string PickKlaxonClip()
        {
            try
            {
                string[] files = Directory.GetFiles(KlaxonFolder, "*.wav");
                // Picks one WAV at random; an empty or missing folder returns null.
                return files.Length == 0 ? null : files[Rnd.Next(files.Length)];
            }
            catch { return null; }
        }

        /// <summary>Ends every active alarm at once, freeing what each holds as Tick does.</summary>
        public static void Clear()
        {
            foreach (Alarm t in Active) t.EndTime = 0;
            Tick();
        }

        public static void Tick()
        {
            if (Active.Count == 0) return;
            // Walks backwards so RemoveAt does not skip the next alarm.
            for (int i = Active.Count - 1; i >= 0; i--)
            {
                Alarm t = Active[i];
                if (Game.GameTime >= t.EndTime)
                {
                    // An alarm owns either a SoundPlayer or a native sound id, never both, and
                    // frees only what it holds.
                    if (t.Player != null)
                    {
                        t.Player.Stop();
                        t.Player.Dispose();
                    }
                    else if (t.SoundId >= 0)
                    {
                        Function.Call(Hash.STOP_SOUND, t.SoundId);
                        Function.Call(Hash.RELEASE_SOUND_ID, t.SoundId);
                    }
                    Active.RemoveAt(i);
                    continue;
                }

                // Native sounds are left alone here; only custom clips are restarted every 2s
                // until the end time.
                if (t.Player != null && Game.GameTime >= t.NextTriggerTime)
                {
                    t.Player.Play();
                    t.NextTriggerTime = Game.GameTime + RetriggerMs;
                }
            }
        }
    }
}
