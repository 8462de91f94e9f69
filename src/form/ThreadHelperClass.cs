/*
 * Each method changes the control directly when called on the thread that created it. From any
 * other thread it goes through Invoke, which runs the change on the control's thread and blocks
 * the caller until the change is done. WinForms controls must only be changed from the thread that
 * created them.
 */
using System.Windows.Forms;

namespace QuariNor.form
{
    /// <summary>
    /// Changes a control's children and cursor on the control's own thread, whichever thread asks.
    /// </summary>
    public static class ThreadHelperClass
    {
        public static void AddControl(Control parent, Control child)
        {
            if (parent.InvokeRequired)
                parent.Invoke((MethodInvoker)(() => parent.Controls.Add(child)));
            else
                parent.Controls.Add(child);
        }

        public static void RemoveControl(Control parent, Control child)
        {
            if (parent.InvokeRequired)
                parent.Invoke((MethodInvoker)(() => parent.Controls.Remove(child)));
            else
                parent.Controls.Remove(child);
        }

        public static void ChangeCursor(Control control, Cursor cursor)
        {
            if (control.InvokeRequired)
                control.Invoke((MethodInvoker)(() => control.Cursor = cursor));
            else
                control.Cursor = cursor;
        }
    }
}
