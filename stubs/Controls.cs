// Stand-in for Visual WebGUI: plain controls that keep the values src/ sets and read, with no
// renderer behind them. Only the members that src/ calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Gizmox.WebGUI.Forms
{
    public enum DockStyle { Top, Bottom }

    public enum FormBorderStyle { FixedToolWindow }

    // Padding, BorderColor and BorderWidth only feed a renderer, which this stand-in does not have.
    public struct Padding
    {
        public Padding(int left, int top, int right, int bottom) { }
    }

    public class BorderColor
    {
        public BorderColor(Color color) { }
    }

    public class BorderWidth
    {
        public BorderWidth(int width) { }
    }

    public class Control : Component
    {
        public List<Control> Controls { get; } = new List<Control>();
        public DockStyle Dock { get; set; }
        public Point Location { get; set; }
        public string Name { get; set; }
        public Size Size { get; set; }
        public int TabIndex { get; set; }
        public string Text { get; set; }

        public void SuspendLayout() { }

        public void ResumeLayout(bool performLayout) { }
    }

    public class Label : Control
    {
        public Font Font { get; set; }
        public Padding Padding { get; set; }
        public ContentAlignment TextAlign { get; set; }
    }

    public class Panel : Control
    {
        public BorderColor BorderColor { get; set; }
        public BorderWidth BorderWidth { get; set; }
    }

    public class ProgressBar : Control
    {
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public int Value { get; set; }
    }

    public class Form : Control
    {
        public Color BackColor { get; set; }
        public bool CloseBox { get; set; }
        public FormBorderStyle FormBorderStyle { get; set; }
        public bool MaximizeBox { get; set; }
        public bool MinimizeBox { get; set; }

        // Nothing is shown without a renderer, so closing has nothing to take down.
        public void Close() { }
    }
}
