/*
 * Paints over the combo box after Windows has drawn it. After each WM_PAINT that the base handler
 * has processed, it fills the drop-down button area with ButtonColor, draws a small downward
 * triangle on it in ForeColor, and outlines the whole control in BorderColor. Setting either color
 * invalidates the control, so the next paint uses the new value. The Simple style is skipped
 * because it shows no drop-down button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuariNor.form
{
    /// <summary>
    /// A combo box that draws its frame in BorderColor and its drop-down button in ButtonColor.
    /// </summary>
    public class ColoredComboBox : ComboBox
    {
        private const int WM_PAINT = 0x000F;

        private Color borderColor = Color.Gray;
        private Color buttonColor = Color.LightGray;

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        public Color ButtonColor
        {
            get { return buttonColor; }
            set
            {
                buttonColor = value;
                Invalidate();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so this drawing lands on top of the system's; drawing
            // before it would be painted over.
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && DropDownStyle != ComboBoxStyle.Simple)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    int buttonWidth = SystemInformation.VerticalScrollBarWidth;
                    // The button is one scroll bar wide and inset one pixel from the top, right
                    // and bottom so the frame stays visible. With Width 120 and a 17 pixel scroll
                    // bar, it spans x 102 to 118, which leaves column 119 for the border.
                    Rectangle button = new Rectangle(Width - buttonWidth - 1, 1, buttonWidth, Height - 2);
                    using (Brush brush = new SolidBrush(buttonColor))
                    {
                        graphics.FillRectangle(brush, button);
                    }
                    int middleX = button.Left + button.Width / 2;
                    int middleY = button.Top + button.Height / 2;
                    using (Brush arrow = new SolidBrush(ForeColor))
                    {
                        // The triangle is 8 pixels wide and 4 tall, centred on the button.
                        graphics.FillPolygon(arrow, new[] { new Point(middleX - 4, middleY - 2), new Point(middleX + 4, middleY - 2), new Point(middleX, middleY + 2) });
                    }
                    using (Pen pen = new Pen(borderColor))
                    {
                        graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
                    }
                }
            }
        }
    }
}
