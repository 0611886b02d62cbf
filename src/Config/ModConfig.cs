/*
 * Holds the mod's settings, loaded lazily from an ini the first time Instance is read and then
 * kept. Load starts from a new ModConfig whose property initializers carry the defaults, then
 * overwrites each property from the ini. Keys and floats go through parse helpers that return the
 * fallback on blank or invalid text. Any exception during loading is swallowed, so properties set
 * before the failure keep their ini values and the rest stay at defaults.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using GTA;

namespace LSNetwork.Config
{
    /// <summary>
    /// Reads tweakable settings from scripts/GHOSTLINE V.ini.
    /// Missing or unparseable values fall back to safe defaults.
    /// </summary>
    public sealed class ModConfig
    {
        private static ModConfig _instance;
        /// <summary>
        /// The first read runs Load and later reads return the same object, so edits to the ini
        /// made after that are not picked up by this instance.
        /// </summary>
        public static ModConfig Instance => _instance ?? (_instance = Load());

        private static ModConfig Load()
        {
            var cfg = new ModConfig();
            try
            {
                var s = ScriptSettings.Load("scripts\\GHOSTLINE V.ini");
                // The string default is handed to ParseKey, which falls back to the enum default
                // on bad text. "Enter" for SelectKey parses to Keys.Enter, which has the same
                // value as Keys.Return.
                cfg.ToggleKey         = ParseKey  (s.GetValue<string>("Controls", "ToggleKey",        "F5"),     Keys.F5);
                cfg.InteractKey       = ParseKey  (s.GetValue<string>("Controls", "InteractKey",      "E"),      Keys.E);
                cfg.BackKey           = ParseKey  (s.GetValue<string>("Controls", "BackKey",         "Back"),   Keys.Back);
                cfg.NavigateUpKey     = ParseKey  (s.GetValue<string>("Controls", "NavigateUpKey",    "Up"),     Keys.Up);
                cfg.NavigateDownKey   = ParseKey  (s.GetValue<string>("Controls", "NavigateDownKey",  "Down"),   Keys.Down);
                cfg.SelectKey         = ParseKey  (s.GetValue<string>("Controls", "SelectKey",        "Enter"),  Keys.Return);

                // Floats are fetched as raw strings and parsed with the invariant culture, so
                // "0.5" means one half even on systems that use a comma as the decimal separator.
                cfg.ScanRadius        = ParseFloat(s, "Scanner", "ScanRadius",          20f);
                cfg.ScanFieldOfView   = ParseFloat(s, "Scanner", "ScanFieldOfView",     28f);
                cfg.BeamLerpSpeed     = ParseFloat(s, "Scanner", "BeamLerpSpeed",        8f);

                // Bools use the library's own conversion with a default rather than a helper.
                cfg.AudioEnabled      = s.GetValue<bool>("Audio", "Enabled", true);
                cfg.AudioVolume       = ParseFloat(s, "Audio", "Volume",                 1f);

                cfg.ShowDebugTargetInfo = s.GetValue<bool>("Debug", "ShowDebugTargetInfo", false);

                cfg.PhoneOffsetX      = ParseFloat(s, "Phone", "OffsetX",               0.312f);
                cfg.PhoneOffsetY      = ParseFloat(s, "Phone", "OffsetY",               0.348f);
                cfg.PhoneOffsetZ      = ParseFloat(s, "Phone", "OffsetZ",               0.32f);

                cfg.PhoneRotX         = ParseFloat(s, "Phone", "RotX",                  -15f);
                cfg.PhoneRotY         = ParseFloat(s, "Phone", "RotY",                  0f);
                cfg.PhoneRotZ         = ParseFloat(s, "Phone", "RotZ",                  0f);
            }
            catch (Exception)
            {
                // Keep defaults — a bad ini should never block the mod from loading.
            }
            return cfg;
        }

        private static float ParseFloat(ScriptSettings s, string section, string key, float fallback)
        {
            string raw = s.GetValue<string>(section, key, null);
            if (string.IsNullOrWhiteSpace(raw)) return fallback;
            // NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
            // spaces, but no thousands separators. For example, "1,5" fails and yields the
            // fallback instead of 15.
            return float.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
                ? v : fallback;
        }

        private static Keys ParseKey(string raw, Keys fallback)
        {
            if (string.IsNullOrWhiteSpace(raw)) return fallback;
            // Case is ignored, so "f5" gives Keys.F5. Numeric text also parses: "116" gives
            // Keys.F5, whose value is 116.
            return Enum.TryParse<Keys>(raw.Trim(), true, out var key) ? key : fallback;
        }

        /// <summary>
        /// These initializers are the values kept when the ini is missing or Load throws early.
        /// They match the fallbacks passed in Load, so changing a default means changing both
        /// places.
        /// </summary>
        public Keys ToggleKey       { get; private set; } = Keys.F5;
        public Keys InteractKey     { get; private set; } = Keys.E;
        public Keys BackKey         { get; private set; } = Keys.Back;
        public Keys NavigateUpKey   { get; private set; } = Keys.Up;
        public Keys NavigateDownKey { get; private set; } = Keys.Down;
        public Keys SelectKey       { get; private set; } = Keys.Return;

        public float ScanRadius      { get; private set; } = 20f;
        public float ScanFieldOfView { get; private set; } = 28f;
        public float BeamLerpSpeed   { get; private set; } = 8f;

        public bool  AudioEnabled    { get; private set; } = true;
        public float AudioVolume     { get; private set; } = 1f;

        public bool ShowDebugTargetInfo { get; private set; } = false;

        public float PhoneOffsetX    { get; private set; } = 0.312f;
        public float PhoneOffsetY    { get; private set; } = 0.348f;
        public float PhoneOffsetZ    { get; private set; } = 0.32f;

        public float PhoneRotX       { get; private set; } = -15f;
        public float PhoneRotY       { get; private set; } = 0f;
        public float PhoneRotZ       { get; private set; } = 0f;
    }
}
