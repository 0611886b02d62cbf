// Stand-in for the game's script host (GTA.UI of ScriptHookVDotNet API v3), not the real one.
using System.Collections.Generic;

namespace GTA.UI
{
    public static class Notification
    {
        /// <summary>Every message shown, in order, for the host to print.</summary>
        public static List<string> Shown { get; } = new List<string>();

        public static void Show(string message, bool blinking = false)
        {
            Shown.Add(message);
        }
    }
}
