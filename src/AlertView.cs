/*
 * Builds the window content of one alert on a given form. It sets the form's title and fixed,
 * self-sizing frame, then stacks the name, the icon and picture, the descriptions and the links
 * top-down in a panel. Any text, image or URL that is empty or null is left out, and every link
 * goes through one shared click handler. The panel is returned so the caller can add buttons
 * beneath, as DesktopAlertWindow does with Close.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Lays out what a window shows of one alert: the printer's name, the severity icon and the
    /// printer's picture (each when there is one), the short and long description and the links
    /// that are set.
    /// </summary>
    internal static class AlertView
    {
        /// <summary>
        /// Fills the form with the alert and returns the panel, to which the form adds its own
        /// controls below the alert.
        /// </summary>
        public static FlowLayoutPanel Build(Form form, AlertInfo info, Image picture, Image icon)
        {
            form.Text = info.FriendlyName;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            // GrowAndShrink makes the form fit its content exactly, because the number of labels
            // and links differs from one alert to the next.
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            panel.AutoSize = true;
            panel.Padding = new Padding(8);
            form.Controls.Add(panel);

            AddLabel(panel, info.FriendlyName, FontStyle.Bold);
            // This inner panel keeps the default left-to-right flow, so the icon sits beside the
            // printer's picture, icon first. When both images are null, it stays as an empty
            // entry.
            FlowLayoutPanel pictures = new FlowLayoutPanel();
            pictures.AutoSize = true;
            AddPicture(pictures, icon);
            AddPicture(pictures, picture);
            panel.Controls.Add(pictures);
            AddLabel(panel, info.ShortDescription, FontStyle.Bold);
            AddLabel(panel, info.LongDescription, FontStyle.Regular);

            AddLink(panel, info.AlertURLText, info.AlertURL);
            AddLink(panel, info.HelpURLText, info.HelpURL);
            AddLink(panel, info.FraudInfoURLText, info.FraudInfoURL);
            // The order-supplies link is the only one gated on IsSupplyAlert; each other link
            // appears whenever its URL is set.
            if (info.IsSupplyAlert)
            {
                AddLink(panel, info.OrderSuppliesURLText, info.OrderSuppliesURL);
            }
            AddLink(panel, info.SuppliesStatusURLText, info.SuppliesStatusURL);
            AddLink(panel, info.ReturnAndRecyclingURLText, info.ReturnAndRecyclingURL);
            return panel;
        }

        public static Button AddButton(FlowLayoutPanel panel, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            // Returned so the caller can make it the form's AcceptButton, letting Enter press it.
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        static void AddLabel(FlowLayoutPanel panel, string text, FontStyle style)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Label label = new Label();
                label.Text = text;
                label.AutoSize = true;
                // A height of 0 leaves the height unbounded, so long text wraps at 360 pixels wide
                // and grows downward.
                label.MaximumSize = new Size(360, 0);
                label.Font = new Font(panel.Font, style);
                panel.Controls.Add(label);
            }
        }

        static void AddPicture(FlowLayoutPanel panel, Image image)
        {
            if (image != null)
            {
                PictureBox box = new PictureBox();
                box.Image = image;
                box.SizeMode = PictureBoxSizeMode.AutoSize;
                panel.Controls.Add(box);
            }
        }

        static void AddLink(FlowLayoutPanel panel, string text, string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                LinkLabel link = new LinkLabel();
                // When no text is given, the URL itself is shown.
                link.Text = string.IsNullOrEmpty(text) ? url : text;
                link.AutoSize = true;
                // The URL travels in Tag so that the single OpenLink handler knows which address
                // the clicked link holds.
                link.Tag = url;
                link.LinkClicked += new LinkLabelLinkClickedEventHandler(OpenLink);
                panel.Controls.Add(link);
            }
        }

        static void OpenLink(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string url = (string)((LinkLabel)sender).Tag;
            try
            {
                // Process.Start with a URL asks the shell to open it with the default handler. A
                // failure is logged at level 3 and swallowed, so a bad link never takes down the
                // window.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                DebugOutput.WriteLine("AlertView: cannot open {0}: {1}", 3, url, ex.Message);
            }
        }
    }
}
