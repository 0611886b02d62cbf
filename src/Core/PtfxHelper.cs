using GTA;
using GTA.Native;

namespace LSNetwork.Core
{
    /// <summary>
    /// Helpers for loading named particle effect assets so that effects can be
    /// triggered from a script.
    /// </summary>
    public static class PtfxHelper
    {
        /// <summary>
        /// Ensures a PTFX asset is loaded into memory, waiting briefly if needed.
        /// Returns true if the asset is available.
        /// </summary>
        public static bool RequestAndWait(string asset, int timeoutMs = 1000)
        {
            if (Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, asset))
                return true;

            Function.Call(Hash.REQUEST_NAMED_PTFX_ASSET, asset);

            // Game.GameTime is in milliseconds, so the elapsed difference compares directly with
            // timeoutMs; Wait(0) yields one frame per check.
            int start = Game.GameTime;
            while (!Function.Call<bool>(Hash.HAS_NAMED_PTFX_ASSET_LOADED, asset))
            {
                // Returns false on timeout but leaves the request pending, so a later call may
                // find the asset loaded.
                if (Game.GameTime - start > timeoutMs) return false;
                Script.Wait(0);
            }
            return true;
        }
    }
}
