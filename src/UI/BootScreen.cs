/*
 * Runs a timed three-step sequence. Reset returns to step 0 and beeps. Each Update then adds the
 * frame time and, every 0.55 s, advances one step and beeps. Draw shows the text for the current
 * step. After three advances, about 1.65 s, IsDone becomes true and Update does nothing more until
 * the next Reset.
 */
using System.Drawing;
using GTA;

namespace LSNetwork.UI
{
    /// <summary>
    /// Boot animation: "CONNECTING..." → "AUTHENTICATING..." → "ACCESS GRANTED", with matching beeps.
    /// </summary>
    public sealed class BootScreen
    {
        private const float StepSeconds = 0.55f;
        private float _timer;
        private int _step;
        private bool _beeped;
        public bool IsDone { get { return _step >= 3; } }

        public void Reset()
        {
            _timer = 0f;
            _step = 0;
            _beeped = true;
            RawUI.PlayBeep();
        }

        public void Update()
        {
            if (IsDone) return;
            // Game.LastFrameTime is in seconds, the same unit as StepSeconds.
            _timer += Game.LastFrameTime;
            // Reset has beeped already, so Update plays no start beep of its own.
            if (!_beeped) { RawUI.PlayBeep(); _beeped = true; }
            if (_timer >= StepSeconds)
            {
                _timer = 0f;
                _step++;
                // Steps 1 and 2 beep with NAV_UP_DOWN. Reaching step 3 plays the award sound once,
                // because IsDone then blocks further updates.
                if (_step < 3) RawUI.PlayBeep("NAV_UP_DOWN");
                else RawUI.PlayBeep("CHALLENGE_UNLOCKED", "HUD_AWARDS");
            }
        }

        public void Draw()
        {
            RawUI.Rect(0.785f, 0.68f, 0.20f, 0.085f, HudTheme.Background);
            RawUI.RectOutline(0.785f, 0.68f, 0.20f, 0.085f, HudTheme.NeonGreen, 0.0016f);
            RawUI.Text("GHOSTLINE V", 0.885f, 0.690f, 0.27f, HudTheme.NeonGreen, RawUI.TextAlign.Center, 4, true, false);
            // Step 3, reached once IsDone is true, falls to the last branch and keeps showing
            // ACCESS GRANTED in green.
            string text = _step == 0 ? "CONNECTING..." : _step == 1 ? "AUTHENTICATING..." : "ACCESS GRANTED";
            Color color = _step >= 2 ? HudTheme.NeonGreen : HudTheme.CyberBlue;
            RawUI.Text(text, 0.885f, 0.720f, 0.25f, color, RawUI.TextAlign.Center, 4, true, false);
        }
    }
}
