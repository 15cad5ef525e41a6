/*
 * A modal message box shown during background work, whose optional button only asks the attached
 * worker to cancel; it never closes the form itself.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Telbeno.Zalsatia.Dialogs
{
    /// <summary>
    /// A modal message shown while a background worker runs. Its button cancels the worker.
    /// </summary>
    public class Dialog : Form
    {
        public Dialog(string title, string message, bool showButton, string buttonText)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // With no control box the title bar has no close button.
            ControlBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            FlowLayoutPanel layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            // Width is capped at 360 pixels and a height of 0 means no limit, so long messages
            // wrap downward.
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new System.Drawing.Size(360, 0) });
            if (showButton)
            {
                Button button = new Button { Text = buttonText, AutoSize = true };
                button.Click += (sender, e) =>
                {
                    // A click before BackgroundWorker is set does nothing; CancelAsync throws if
                    // the worker does not support cancellation.
                    if (BackgroundWorker != null)
                    {
                        BackgroundWorker.CancelAsync();
                    }
                };
                layout.Controls.Add(button);
            }
            Controls.Add(layout);
        }

        public BackgroundWorker BackgroundWorker { get; set; }
    }
}
