using System;
using GTA;
using LSNetwork.Core;
using LSNetwork.Systems;

namespace LSNetwork
{
    /// <summary>
    /// Entry point. Thin wiring only — no gameplay logic lives here.
    /// </summary>
    public sealed class LSNetworkMain : Script
    {
        private readonly HackSession _session = new HackSession();

        public LSNetworkMain()
        {
            Tick += OnTick;
            KeyDown += (s, e) => _session.OnKeyDown(e.KeyCode);
            Aborted += OnAborted;
        }

        /// <summary>
        /// Runs every frame: the session first, then each tracker, so a hack fired from a key or
        /// menu this frame is picked up by its tracker on the same tick.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            _session.Tick();
            ChaosEntityTracker.Tick();
            PursuitTracker.Tick();
            AtmGuardTracker.Tick();
            AlarmSoundTracker.Tick();
        }

        /// <summary>
        /// On script abort the session closes, tracked chaos entities are cleared and alarms stop.
        /// </summary>
        private void OnAborted(object sender, EventArgs e)
        {
            _session.Close();
            ChaosEntityTracker.Clear();
            AlarmSoundTracker.Clear();
        }
    }
}
