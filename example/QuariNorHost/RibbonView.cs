// Part of the host example, which stands in for Outlook: renders a ribbon's custom UI XML as
// WinForms controls and calls the callbacks the XML names on the add-in's ribbon, by reflection.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace QuariNorHost
{
    /// <summary>
    /// The view is the IRibbonUI the add-in receives in its onLoad callback, so the add-in's
    /// Invalidate calls rebuild this panel.
    /// </summary>
    public class RibbonView : FlowLayoutPanel, IRibbonUI
    {
        /// <summary>
        /// It is kept as object because callbacks are found by name on its runtime type.
        /// </summary>
        private readonly object ribbon;
        private readonly XElement customUI;

        public RibbonView(IRibbonExtensibility ribbon, string ribbonId)
        {
            this.ribbon = ribbon;
            // The XML for this ribbon id is parsed once; each Invalidate renders from the same
            // tree and asks the get callbacks again.
            customUI = XElement.Parse(ribbon.GetCustomUI(ribbonId));
            Dock = DockStyle.Top;
            Height = 70;
            BackColor = Color.FromArgb(240, 240, 240);
            // onLoad runs before the first render with this view as the IRibbonUI argument;
            // without an onLoad attribute nothing is called.
            call((string)customUI.Attribute("onLoad"), this);
            Invalidate();
        }

        /// <summary>
        /// Builds the controls anew, asking every getter again, as Office does after Invalidate.
        /// </summary>
        public new void Invalidate()
        {
            // A call from another thread is posted to the UI thread and returns at once, since
            // controls may only be touched there.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)Invalidate);
                return;
            }
            Controls.Clear();
            // Every group in the XML, under any tab, is flattened into one row of controls in
            // document order.
            foreach (XElement group in customUI.Descendants().Where(element => element.Name.LocalName == "group"))
                foreach (XElement element in group.Elements())
                    Controls.Add(render(element));
        }

        private Control render(XElement element)
        {
            var control = new RibbonControl(element);
            string kind = element.Name.LocalName;
            if (kind == "dropDown")
            {
                // Options are listed by id, and onAction gets the control, the chosen id and its
                // index; for example, index 1 passes the second item's id.
                var items = element.Elements().Select(item => (string)item.Attribute("id")).ToArray();
                var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70, Name = control.Id };
                comboBox.Items.AddRange(items);
                comboBox.Enabled = enabled(element, control);
                comboBox.SelectedIndexChanged += (sender, e) =>
                    call((string)element.Attribute("onAction"), control, items[comboBox.SelectedIndex], comboBox.SelectedIndex);
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Width = 80, Height = 60 };
                panel.Controls.Add(new Label { Text = label(element, control), AutoSize = true });
                panel.Controls.Add(comboBox);
                return panel;
            }

            // A toggleButton becomes a button-styled CheckBox whose pressed state comes from
            // getPressed, or false when there is none.
            ButtonBase button = kind == "toggleButton"
                ? new CheckBox { Appearance = Appearance.Button, Checked = (bool)(call((string)element.Attribute("getPressed"), control) ?? false) }
                : (ButtonBase)new Button();
            button.Name = control.Id;
            // Kinds ending in "enu", such as menu and dynamicMenu, get a down arrow.
            button.Text = label(element, control) + (kind.EndsWith("enu") ? " ▾" : "");
            button.AutoSize = true;
            button.Height = 60;
            button.TextImageRelation = TextImageRelation.ImageAboveText;
            button.Image = call((string)element.Attribute("getImage"), control) as Image;
            button.Enabled = enabled(element, control);
            button.Click += (sender, e) =>
            {
                // A CheckBox flips Checked before raising Click, so onAction receives the new
                // pressed state.
                if (kind == "toggleButton")
                    call((string)element.Attribute("onAction"), control, ((CheckBox)button).Checked);
                else if (kind == "button")
                    call((string)element.Attribute("onAction"), control);
                else
                {
                    // Any other kind opens a popup below the button; a dynamicMenu's items come
                    // from the XML its getContent returns at click time, and every other kind uses
                    // its own child elements.
                    XElement content = kind == "dynamicMenu"
                        ? XElement.Parse((string)call((string)element.Attribute("getContent"), control))
                        : element;
                    var menu = new ContextMenuStrip();
                    menu.Items.AddRange(content.Elements().Select(menuItem).ToArray());
                    menu.Show(button, new Point(0, button.Height));
                }
            };
            return button;
        }

        private ToolStripItem menuItem(XElement element)
        {
            var control = new RibbonControl(element);
            var item = new ToolStripMenuItem(label(element, control)) { Name = control.Id, Tag = control.Tag };
            // A nested menu recurses into a submenu, and every other item runs its onAction on
            // click.
            if (element.Name.LocalName == "menu")
                item.DropDownItems.AddRange(element.Elements().Select(menuItem).ToArray());
            else
                item.Click += (sender, e) => call((string)element.Attribute("onAction"), control);
            return item;
        }

        /// <summary>
        /// A static label wins over getLabel, and the id is the last fallback.
        /// </summary>
        private string label(XElement element, RibbonControl control) =>
            (string)element.Attribute("label") ?? (string)call((string)element.Attribute("getLabel"), control) ?? control.Id;

        private bool enabled(XElement element, RibbonControl control) =>
            (bool)(call((string)element.Attribute("getEnabled"), control) ?? true);

        /// <summary>
        /// A missing callback attribute yields null; otherwise the public method of that name is
        /// invoked with the given arguments and its result is returned boxed.
        /// </summary>
        private object call(string callback, params object[] arguments) =>
            callback == null ? null : ribbon.GetType().GetMethod(callback).Invoke(ribbon, arguments);

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(XElement element)
            {
                // A missing id or tag attribute leaves the property null.
                Id = (string)element.Attribute("id");
                Tag = (string)element.Attribute("tag");
            }

            public string Id { get; }
            public string Tag { get; }
        }
    }
}
