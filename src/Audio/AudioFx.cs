/*
 * Plays fixed frontend sound cues for menu moves, access results and an alarm through the
 * PLAY_SOUND_FRONTEND native. Each method returns without playing anything when the config's audio
 * flag is off. The flag is read through ModConfig.Instance on every call, so the first sound loads
 * the ini if nothing has read the config yet.
 */
using GTA.Native;
using ModConfig = LSNetwork.Config.ModConfig;

namespace LSNetwork.Audio
{
    /// <summary>
    /// Central place for frontend/2D sounds. Every sound is skipped when audio is
    /// disabled in the ini.
    /// </summary>
    public static class AudioFx
    {
        /// <summary>
        /// Read fresh on each call rather than cached here, so it always reflects the singleton's
        /// value.
        /// </summary>
        private static bool Enabled => ModConfig.Instance.AudioEnabled;

        public static void Beep()
        {
            if (!Enabled) return;
            // Passing -1 as the sound id plays the sound without keeping a handle, so it cannot be
            // stopped later.
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "NAV_UP_DOWN", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
        }

        public static void Select()
        {
            if (!Enabled) return;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "SELECT", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
        }

        public static void Back()
        {
            if (!Enabled) return;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "BACK", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
        }

        public static void AccessGranted()
        {
            if (!Enabled) return;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "CHALLENGE_UNLOCKED", "HUD_AWARDS", true);
        }

        public static void AccessDenied()
        {
            if (!Enabled) return;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "ERROR", "HUD_FRONTEND_DEFAULT_SOUNDSET", true);
        }

        public static void Alarm()
        {
            if (!Enabled) return;
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, "Lose_1st", "GTAO_FM_Events_Soundset", true);
        }
    }
}
