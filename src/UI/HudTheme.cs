/*
 * Supplies the shared colours as ARGB values, alpha first, and picks an accent colour for each
 * scan state.
 */
using System.Drawing;
using LSNetwork.Core;

namespace LSNetwork.UI
{
    /// <summary>
    /// The terminal palette for the whole mod — dark panels with green/cyan/red/yellow accents, plus a mapping
    /// from <see cref="ScanState"/> to an accent colour.
    /// </summary>
    public static class HudTheme
    {
        /// <summary>
        /// Alpha 215 leaves the panels slightly see-through. SelectionFill, at alpha 90, lets the
        /// panel show through the highlight.
        /// </summary>
        public static readonly Color Background    = Color.FromArgb(215, 6, 10, 12);
        public static readonly Color PanelBorder   = Color.FromArgb(255, 0, 255, 160);
        public static readonly Color NeonGreen     = Color.FromArgb(255, 0, 255, 140);
        public static readonly Color CyberBlue     = Color.FromArgb(255, 0, 195, 255);
        public static readonly Color AlertRed      = Color.FromArgb(255, 255, 45, 45);
        public static readonly Color WarnYellow    = Color.FromArgb(255, 255, 210, 60);
        public static readonly Color TextPrimary   = Color.FromArgb(255, 220, 255, 240);
        public static readonly Color TextSecondary = Color.FromArgb(180, 150, 200, 190);
        public static readonly Color TextDim       = Color.FromArgb(140, 110, 140, 135);
        public static readonly Color SelectionFill = Color.FromArgb(90, 0, 255, 140);

        public static Color ForScanState(ScanState state)
        {
            switch (state)
            {
                case ScanState.Available:  return NeonGreen;
                case ScanState.Scanning:   return WarnYellow;
                case ScanState.Connected:  return CyberBlue;
                case ScanState.Denied:     return AlertRed;
                // Any ScanState value not listed falls back to the dim text colour.
                default:                   return TextDim;
            }
        }
    }
}
