using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// LegendPanel draws a two-column table of labels and values on a chart.
/// Add the rows to be displayed using AddEntry() and change their values with UpdateEntry().
/// Call Clear() to remove all rows.
/// </summary>
internal class LegendPanel
{
    /// <summary>
    /// Starting height only; the first Draw replaces it with the measured text height.
    /// </summary>
    internal int rowHeight = 15; // height of each line
    internal Color headerColor = Color.FromKnownColor(KnownColor.ControlLight);
    internal Font labelFont = new Font("Tahoma", 8);
    private Pen borderPen = new Pen(Color.DarkGray);
    internal Color defaultColor = Color.Black;
    internal int topOffset = 12; // location of the first shape

    internal int totalHeight = 0; // total height of the shape
    /// <summary>
    /// Zero means Draw has not run yet, and the first Draw sets up brushes and sizes.
    /// </summary>
    private int columnWidth = 0; // width of each rectangle
    private StringFormat rightAlign = new StringFormat();
    private Brush backgroundBrush;
    internal SolidBrush textBrush;
    private Dictionary<string, LegendEntry> entries = new Dictionary<string, LegendEntry>();
    /// <summary>
    /// Keeps rows in the order they were added, because the dictionary's enumeration order is not
    /// relied on.
    /// </summary>
    List<string> order = new List<string>();

    internal LegendPanel()
    {
        
    }

    internal void Clear()
    {
        entries.Clear();
        order.Clear();
    }

    /// <summary>
    /// Keys must be unique: Dictionary.Add throws ArgumentException on a duplicate, after the key
    /// is already in order.
    /// </summary>
    internal void AddEntry(string key, string label, Color tint)
    {
        order.Add(key);
        LegendEntry entry = new LegendEntry(key, label, tint);
        entries.Add(key, entry);
    }

    internal void AddEntry(string key, string label)
    {
        order.Add(key);
        LegendEntry entry = new LegendEntry(key, label, this.defaultColor);
        entries.Add(key, entry);            
    }

    // change the value and its colour
    internal void UpdateEntry(string key, string value, Color tint)
    {
        // An unknown key throws KeyNotFoundException.
        LegendEntry entry = entries[key];
        entry.Value = value;
        entry.Tint = tint;
    }

    internal void UpdateEntry(string key, string value)
    {
        LegendEntry entry = entries[key];
        entry.Value = value;
    }

    public void Draw(Graphics graphics, Rectangle bounds) 
    {
        // new chart? If so, create brushes and get text height
        if (this.columnWidth == 0)
        {
            // Both columns are as wide as thirteen X characters, and longer text is laid out
            // within that cell width.
            SizeF textSize = graphics.MeasureString("XXXXXXXXXXXXX", this.labelFont);
            this.rowHeight = (int)textSize.Height;
            this.columnWidth = (int)textSize.Width;
            this.backgroundBrush = new SolidBrush(this.headerColor);
            this.textBrush = new SolidBrush(Color.Black);
            this.rightAlign.Alignment = StringAlignment.Far;
            // Set once on the first Draw, so it counts only the rows present at that time.
            totalHeight = rowHeight * order.Count;
        }
        // The height uses the current row count, so rows added after the first Draw are still
        // filled. With 4 rows of 13 pixels the area is 52 pixels high.
        Rectangle area = new Rectangle(bounds.X + 2, bounds.Y + topOffset,
                                columnWidth * 2,
                                rowHeight * order.Count);
        graphics.FillRectangle(this.backgroundBrush, area);

        Rectangle labelCell = new Rectangle(
            area.X,
            area.Y, 
            columnWidth,
            rowHeight);

        Rectangle valueCell = new Rectangle(
            area.X + columnWidth, 
            area.Y,
            columnWidth,
            rowHeight);

        int row = 0;
        foreach (string name in order)
        {
            LegendEntry entry = entries[name];
            labelCell.X = area.X;
            valueCell.X = area.X + columnWidth;
            labelCell.Y = area.Y + row * rowHeight;
            valueCell.Y = area.Y + row * rowHeight;
            graphics.DrawRectangle(borderPen, labelCell);
            graphics.DrawRectangle(borderPen, valueCell);
            // The label is right-aligned, so moving its cell left keeps the text off the border
            // between columns.
            labelCell.X = labelCell.X - 2; // shift label column 2 pixels to left
            valueCell.X = valueCell.X + 2; // shift value column 2 pixels to right
            // A single brush is recoloured for each row.
            this.textBrush.Color = entry.Tint;
            graphics.DrawString(entry.Label, this.labelFont, this.textBrush, labelCell, this.rightAlign);
            // A row whose value was never set shows only its label.
            if (entry.Value != null)
                graphics.DrawString(entry.Value, this.labelFont, this.textBrush, valueCell);
            row++;
        }
    }
 
    internal class LegendEntry
    {
        internal string Key;
        internal string Label;
        internal string Value;
        internal Color Tint;

        internal LegendEntry(string key, string label, Color tint)
        {
            Key = key;
            Label = label;
            Tint = tint;
        }
    }
}
