/*
 * A modal error box; Message and ButtonText pass straight through to its label and button, and a
 * click on the button ends ShowDialog with OK.
 */
using System.Windows.Forms;

namespace Telbeno.Zalsatia.Dialogs
{
    /// <summary>
    /// A modal error message with one button that closes it.
    /// </summary>
    public class ErrorDialog : Form
    {
        /// <summary>
        /// Wraps at 360 pixels wide, with no height limit.
        /// </summary>
        private readonly Label _message = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(360, 0) };
        /// <summary>
        /// A button with a DialogResult closes a modally shown form with that result, so no click
        /// handler is needed.
        /// </summary>
        private readonly Button _button = new Button { AutoSize = true, DialogResult = DialogResult.OK };

        public ErrorDialog()
        {
            Text = "Error";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);
            // Enter also presses the button.
            AcceptButton = _button;

            FlowLayoutPanel layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            layout.Controls.Add(_message);
            layout.Controls.Add(_button);
            Controls.Add(layout);
        }

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        public string ButtonText
        {
            get { return _button.Text; }
            set { _button.Text = value; }
        }
    }
}
