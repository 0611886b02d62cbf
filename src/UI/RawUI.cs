using System;
using System.Drawing;
using GTA.Math;
using GTA.Native;

namespace LSNetwork.UI
{
    /// <summary>
    /// Thin wrappers over the native 2D drawing RAGE exposes to scripts: flat rects (<c>DRAW_RECT</c>), text
    /// (<c>SET_TEXT_*</c>/<c>END_TEXT_COMMAND_DISPLAY_TEXT</c>), 3D lines (<c>DRAW_LINE</c>) and frontend beeps.
    /// </summary>
    public static class RawUI
    {
        public enum TextAlign { Left, Center, Right }

        /// <summary>Filled rectangle, screen-space fractions (0-1). DRAW_RECT anchors on the centre, so x/y here are converted to left/top.</summary>
        public static void Rect(float x, float y, float w, float h, Color c)
        {
            // DRAW_RECT takes a centre point, so half the size is added: x 0.655 with w 0.27 gives
            // centre 0.79.
            Function.Call(Hash.DRAW_RECT,
                x + (w * 0.5f), y + (h * 0.5f), w, h,
                c.R, c.G, c.B, c.A,
                false);
        }

        /// <summary>Outlines a rectangle with four thin rects.</summary>
        public static void RectOutline(float x, float y, float w, float h, Color c, float thickness = 0.0016f)
        {
            Rect(x, y, w, thickness, c);                                   // top
            Rect(x, y + h - thickness, w, thickness, c);                   // bottom
            // Side bars are 0.6 of the thickness, which evens out the horizontal and vertical
            // lines on a wide screen.
            Rect(x, y, thickness * 0.6f, h, c);                            // left
            Rect(x + w - thickness * 0.6f, y, thickness * 0.6f, h, c);     // right
        }

        /// <summary>Draws a line of screen-space text at fraction-of-screen coords. Long strings are split into several
        /// <c>ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME</c> components so they aren't truncated.</summary>
        public static void Text(string text, float x, float y, float scale, Color c,
                                TextAlign align = TextAlign.Left, int font = 4, bool dropShadow = true, bool outline = false,
                                bool drawBackdrop = false)
        {
            // The backdrop is an estimate from the text's length and scale, placed by the alignment.
            if (drawBackdrop)
            {
                float w = (text ?? "").Length * scale * 0.018f, h = scale * 0.06f, pad = 0.006f;
                float left = align == TextAlign.Center ? x - w * 0.5f : align == TextAlign.Right ? x - w : x;
                Rect(left - pad, y - pad, w + pad * 2f, h + pad * 2f, HudTheme.Background);
            }
            Function.Call(Hash.SET_TEXT_FONT, font);
            Function.Call(Hash.SET_TEXT_SCALE, scale, scale);
            Function.Call(Hash.SET_TEXT_COLOUR, c.R, c.G, c.B, c.A);
            // Centre mode is set explicitly on every call because text settings apply only to the
            // next draw command.
            Function.Call(Hash.SET_TEXT_CENTRE, align == TextAlign.Center);
            if (align == TextAlign.Right)
            {
                Function.Call(Hash.SET_TEXT_RIGHT_JUSTIFY, true);
                // When right-justified, the wrap end becomes x, so text passed x ends at that
                // point instead of starting there.
                Function.Call(Hash.SET_TEXT_WRAP, 0f, x); // right-justified text ends at x
            }
            else
            {
                // Left and centred text get the full screen width to wrap within.
                Function.Call(Hash.SET_TEXT_WRAP, 0f, 1f);
            }
            if (dropShadow) Function.Call(Hash.SET_TEXT_DROP_SHADOW);
            if (outline) Function.Call(Hash.SET_TEXT_OUTLINE);
            // The "STRING" format takes the text from the substring components added next.
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            AddLongString(text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
        }

        private static void AddLongString(string text)
        {
            // A null or empty string still adds one empty component, so the text command always
            // has a component.
            if (string.IsNullOrEmpty(text)) { Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, ""); return; }
            const int Max = 90;
            // Cuts into 90-character chunks: 200 characters give parts of 90, 90 and 20.
            for (int i = 0; i < text.Length; i += Max)
            {
                string chunk = text.Substring(i, Math.Min(Max, text.Length - i));
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, chunk);
            }
        }

        /// <summary>World-space 3D line — must be called every frame the line should stay visible.</summary>
        public static void Line3D(Vector3 a, Vector3 b, Color c)
        {
            Function.Call(Hash.DRAW_LINE, a.X, a.Y, a.Z, b.X, b.Y, b.Z, c.R, c.G, c.B, c.A);
        }

        /// <summary>Plays a native frontend beep.</summary>
        public static void PlayBeep(string sound = "SELECT", string set = "HUD_FRONTEND_DEFAULT_SOUNDSET")
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1, sound, set, true);
        }
    }
}
