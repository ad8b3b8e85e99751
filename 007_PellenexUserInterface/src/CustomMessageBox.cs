using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pellenex.UserInterface
{
    /// <summary>
    /// Modal message dialog in the Pellenex colours: a main instruction, a line of information
    /// below it, and OK (Error) or Yes/No (Confirmation). Show returns nothing, so WPF callers
    /// need no Windows Forms reference.
    /// </summary>
    public static class CustomMessageBox
    {
        private class MessageForm : Form
        {
            public MessageForm(string title, string instruction, string information, MessageBoxType type)
            {
                Text = title;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                MinimizeBox = false;
                MaximizeBox = false;
                ShowInTaskbar = false;
                BackColor = Color.White;

                var icon = new PictureBox
                {
                    Image = (type == MessageBoxType.Confirmation ? SystemIcons.Question : SystemIcons.Error).ToBitmap(),
                    Size = new Size(32, 32),
                    Margin = new Padding(12, 12, 8, 8)
                };
                var lblInstruction = new Label
                {
                    Text = instruction,
                    AutoSize = true,
                    MaximumSize = new Size(400, 0),
                    Font = new Font("Microsoft Sans Serif", 11.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0))),
                    ForeColor = PellenexColours.ControlHoverBorderColour,
                    Margin = new Padding(0, 16, 12, 4)
                };
                var lblInformation = new Label
                {
                    Text = information,
                    AutoSize = true,
                    MaximumSize = new Size(400, 0),
                    Margin = new Padding(0, 4, 12, 12),
                    Visible = !string.IsNullOrEmpty(information)
                };

                var body = new TableLayoutPanel { ColumnCount = 2, RowCount = 2, AutoSize = true };
                body.Controls.Add(icon, 0, 0);
                body.SetRowSpan(icon, 2);
                body.Controls.Add(lblInstruction, 1, 0);
                body.Controls.Add(lblInformation, 1, 1);

                var pnlButtons = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.RightToLeft,
                    AutoSize = true,
                    Dock = DockStyle.Bottom,
                    Padding = new Padding(8),
                    BackColor = PellenexColours.ControlBackgroundColour
                };
                if (type == MessageBoxType.Confirmation)
                {
                    var btnNo = new PellenexButton { Text = "No", DialogResult = DialogResult.No };
                    var btnYes = new PellenexDefaultButton { Text = "Yes", DialogResult = DialogResult.Yes };
                    pnlButtons.Controls.Add(btnNo);
                    pnlButtons.Controls.Add(btnYes);
                    AcceptButton = btnYes;
                    CancelButton = btnNo;
                }
                else
                {
                    var btnOk = new PellenexDefaultButton { Text = "OK", DialogResult = DialogResult.OK };
                    pnlButtons.Controls.Add(btnOk);
                    AcceptButton = btnOk;
                    CancelButton = btnOk;
                }

                Controls.Add(body);
                Controls.Add(pnlButtons);
                var bodySize = body.GetPreferredSize(Size.Empty);
                ClientSize = new Size(Math.Max(bodySize.Width, 320), bodySize.Height + pnlButtons.GetPreferredSize(Size.Empty).Height);
            }
        }

        /// <summary>
        /// Shows an error or notice with an OK button.
        /// </summary>
        public static void Show(string title, string instruction, string information)
        {
            ShowDialog(title, instruction, information, MessageBoxType.Error);
        }

        /// <summary>
        /// Asks a question; returns Yes, or No (Cancel when the dialog is closed).
        /// </summary>
        public static DialogResult Confirm(string title, string instruction, string information)
        {
            return ShowDialog(title, instruction, information, MessageBoxType.Confirmation);
        }

        private static DialogResult ShowDialog(string title, string instruction, string information, MessageBoxType type)
        {
            using (var box = new MessageForm(title, instruction, information, type))
            {
                return box.ShowDialog();
            }
        }
    }
}
