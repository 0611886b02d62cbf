/*
 * Keeps a list of labelled actions and a selection index. Callers move the index with MoveUp and
 * MoveDown and run the chosen row with Select. Draw renders the menu each frame: a header bar, a
 * body panel sized to the row count, the rows with the selected one highlighted, and a line of key
 * hints below.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LSNetwork.UI
{
    /// <summary>
    /// One selectable row in a <see cref="CustomMenu"/>. <see cref="RightLabel"/> is mutable so a row can show a live value.
    /// </summary>
    public sealed class MenuItem
    {
        public string Label { get; }
        public string RightLabel { get; set; }
        /// <summary>Runs when this row is selected.</summary>
        public Action Execute { get; }
        public MenuItem(string label, Action execute, string rightLabel = null) { Label = label; Execute = execute; RightLabel = rightLabel; }
    }

    /// <summary>
    /// Selectable list menu drawn entirely out of the native RawUI primitives (<c>RawUI.Rect</c>/<c>RawUI.Text</c>).
    /// </summary>
    public sealed class CustomMenu
    {
        public string Title { get; set; }
        public List<MenuItem> Items { get; } = new List<MenuItem>();
        /// <summary>
        /// Starts at 0 and is changed only by MoveUp and MoveDown, both of which wrap around the
        /// current item count.
        /// </summary>
        public int SelectedIndex { get; private set; }

        public void MoveUp()
        {
            if (Items.Count == 0) return;
            // Adding Count before the modulo keeps the index non-negative and wraps from the top.
            // With 4 items at index 0, (0-1+4)%4 = 3.
            SelectedIndex = (SelectedIndex - 1 + Items.Count) % Items.Count;
        }

        public void MoveDown()
        {
            if (Items.Count == 0) return;
            SelectedIndex = (SelectedIndex + 1) % Items.Count;
        }

        public void Select()
        {
            if (Items.Count == 0) return;
            // A row with a null action does nothing when selected.
            Items[SelectedIndex].Execute?.Invoke();
        }

        public void Draw(float x = 0.655f, float y = 0.33f, float w = 0.27f, float rowH = 0.032f)
        {
            float headerH = 0.045f;
            // The body grows with the item count plus a fixed margin. For example, 5 rows at 0.032
            // give 0.16+0.014 = 0.174.
            float bodyH = rowH * Items.Count + 0.014f;
            RawUI.Rect(x, y, w, headerH, HudTheme.PanelBorder);
            RawUI.Text(Title ?? "GHOSTLINE V", x + w * 0.5f, y + 0.007f, 0.40f, Color.Black, RawUI.TextAlign.Center);

            RawUI.Rect(x, y + headerH, w, bodyH, HudTheme.Background);
            RawUI.RectOutline(x, y + headerH, w, bodyH, HudTheme.PanelBorder);
            // Rows start just below the header. After the loop, rowY sits past the last row and
            // places the hint line.
            float rowY = y + headerH + 0.008f;
            for (int i = 0; i < Items.Count; i++)
            {
                bool active = i == SelectedIndex;
                if (active) RawUI.Rect(x + 0.004f, rowY - 0.002f, w - 0.008f, rowH - 0.004f, HudTheme.SelectionFill);
                Color fg = active ? HudTheme.NeonGreen : HudTheme.TextPrimary;
                RawUI.Text(Items[i].Label, x + 0.014f, rowY + 0.002f, 0.32f, fg, RawUI.TextAlign.Left);
                if (!string.IsNullOrEmpty(Items[i].RightLabel))
                    RawUI.Text(Items[i].RightLabel, x + w - 0.014f, rowY + 0.002f, 0.28f, HudTheme.TextDim, RawUI.TextAlign.Right);
                rowY += rowH;
            }

            RawUI.Text("[UP/DOWN] NAVIGATE   [ENTER] SELECT   [BACKSPACE] BACK", x, rowY + 0.010f, 0.24f, HudTheme.TextDim, RawUI.TextAlign.Left);
        }
    }
}
