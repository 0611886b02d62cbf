/*
 * Tracks which target the camera is aimed at and draws a 3D line from the phone to it, plus an
 * info panel. Update must run each frame. It asks TargetDetector for the best target, keeps the
 * current lock when the same entity wins again, and otherwise swaps targets and zeroes the acquire
 * timer. GetCurrentState reads that timer to choose Scanning or Available, and Draw renders with
 * that state unless the caller passes an override.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using LSNetwork.Config;
using LSNetwork.UI;

namespace LSNetwork.Core
{
    /// <summary>
    /// The reticle beam (phone -> target) and the floating target panel.
    /// The beam and panel show the scanning state for the first ~350 ms after a fresh lock
    /// (ScanState.Scanning), then go solid (ScanState.Available) once the lock holds.
    /// Keeping the same target across frames does NOT restart the timer; only switching
    /// to a new target does.
    /// </summary>
    public sealed class ScannerSystem
    {
        /// <summary>
        /// At 60 fps the timer passes this after about 21 Update calls on the same target.
        /// </summary>
        private const float AcquireSeconds = 0.35f;

        private Target _lockedTarget;
        private float _acquireTimer;

        /// <summary>
        /// Yields null once the locked entity no longer exists, even though _lockedTarget still
        /// holds it until the next Update replaces it.
        /// </summary>
        public Target CurrentTarget => _lockedTarget != null && _lockedTarget.IsAlive ? _lockedTarget : null;
        public bool HasSolidLock => CurrentTarget != null && _acquireTimer >= AcquireSeconds;

        public void Update()
        {
            var cam = GameplayCamera.Position;
            var dir = GameplayCamera.Direction;

            var best = TargetDetector.FindBestTarget(cam, dir);

            // Compares entities rather than Target objects because FindBestTarget builds a new
            // Target on every call. A null best always counts as a change, so losing the target
            // clears the lock and resets the timer.
            bool sameTarget = best != null && _lockedTarget != null && best.Entity == _lockedTarget.Entity;
            if (!sameTarget)
            {
                _lockedTarget = best;
                _acquireTimer = 0f;
            }

            // The timer is reset and then incremented in the same call, so a new lock starts at
            // one frame's time rather than zero.
            if (_lockedTarget != null && _lockedTarget.IsAlive)
                _acquireTimer += Game.LastFrameTime;
        }

        public void ClearLock()
        {
            _lockedTarget = null;
            _acquireTimer = 0f;
        }

        public ScanState GetCurrentState()
        {
            // Draw returns early when there is no target, so Denied reaches the panel only through
            // an override.
            if (CurrentTarget == null) return ScanState.Denied;
            return HasSolidLock ? ScanState.Available : ScanState.Scanning;
        }

        // stateOverride lets the caller force a specific beam/panel color,
        // independent of lock stability.
        public void Draw(PhoneController phone, ScanState? stateOverride = null)
        {
            var target = CurrentTarget;
            if (target == null) return;

            // An override such as Connected switches both the color and the prompt, for example to
            // "ACCESS GRANTED", whatever the lock timer says.
            var state = stateOverride ?? GetCurrentState();
            var color = HudTheme.ForScanState(state);
            var from = phone.GetEmitterPosition();
            RawUI.Line3D(from, target.Position, color);
            DrawScanPanel(target, state);
        }

        private static void DrawScanPanel(Target target, ScanState state)
        {
            // Panel layout passed to RawUI. The right column sits at x + 0.189, which is 0.011
            // inside the right edge for w = 0.20 and mirrors the left column's 0.011 inset.
            const float x = 0.785f, y = 0.680f, w = 0.20f, h = 0.142f;
            RawUI.Rect(x, y, w, h, HudTheme.Background);
            RawUI.RectOutline(x, y, w, h, HudTheme.ForScanState(state));

            // Rows step down from y. Starting at 0.680, the rows come out as 0.693, 0.719, 0.740
            // and 0.761, and the prompt lands at 0.791.
            float row = y + 0.013f;
            RawUI.Text(target.DisplayName, x + 0.011f, row, 0.290f, HudTheme.TextPrimary, RawUI.TextAlign.Left);
            row += 0.026f;

            RawUI.Text("SECURITY", x + 0.011f, row, 0.210f, HudTheme.TextDim, RawUI.TextAlign.Left);
            RawUI.Text(target.SecurityLabel, x + 0.189f, row, 0.210f, SecurityColor(target.Security), RawUI.TextAlign.Right);
            row += 0.021f;

            RawUI.Text("NETWORK", x + 0.011f, row, 0.210f, HudTheme.TextDim, RawUI.TextAlign.Left);
            RawUI.Text(target.Network, x + 0.189f, row, 0.210f, HudTheme.NeonGreen, RawUI.TextAlign.Right);
            row += 0.021f;

            RawUI.Text("OWNER", x + 0.011f, row, 0.210f, HudTheme.TextDim, RawUI.TextAlign.Left);
            RawUI.Text(target.Owner, x + 0.189f, row, 0.210f, HudTheme.TextSecondary, RawUI.TextAlign.Right);
            row += 0.030f;

            string prompt = state switch
            {
                ScanState.Available => "PRESS [E] TO CONNECT",
                ScanState.Scanning  => "SCANNING...",
                ScanState.Connected => "ACCESS GRANTED",
                _                   => "ACCESS DENIED",
            };
            RawUI.Text(prompt, x + w / 2f, row, 0.260f, HudTheme.ForScanState(state), RawUI.TextAlign.Center);
        }

        /// <summary>
        /// Any level other than Low or Medium falls through to red, matching SecurityLabel's "HIGH"
        /// default.
        /// </summary>
        private static Color SecurityColor(SecurityLevel s) => s switch
        {
            SecurityLevel.Low    => HudTheme.NeonGreen,
            SecurityLevel.Medium => HudTheme.WarnYellow,
            _                    => HudTheme.AlertRed,
        };
    }
}
