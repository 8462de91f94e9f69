/*
 * Draws a one pixel frame in BorderColor over the text box after each WM_PAINT the base has
 * handled. Setting BorderColor invalidates the control so the next paint uses it. FixedSingle
 * gives a single line border that this frame draws over.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuariNor.form
{
    /// <summary>
    /// A flat text box that draws a one pixel frame in BorderColor.
    /// </summary>
    public class ColoredTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private Color borderColor = Color.Gray;

        public ColoredTextBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT)
            {
                using (Graphics graphics = CreateGraphics())
                using (Pen pen = new Pen(borderColor))
                {
                    graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                }
            }
        }
    }
}
