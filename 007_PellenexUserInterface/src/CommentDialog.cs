using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Pellenex.UserInterface
{
    /// <summary>
    /// Modal dialog in the Pellenex colours that edits the comment of one or more items. It opens
    /// with the given comment; after OK, Comment holds the text entered.
    /// </summary>
    public class CommentDialog : Form
    {
        private readonly TextBox txtComment;

        public CommentDialog(string comment, int itemCount)
        {
            Text = itemCount == 1 ? "Comment" : string.Format(CultureInfo.CurrentCulture, "Comment ({0} items)", itemCount);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(400, 200);

            txtComment = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = comment ?? string.Empty };

            var pnlButtons = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                Dock = DockStyle.Bottom,
                Padding = new Padding(8),
                BackColor = PellenexColours.ControlBackgroundColour
            };
            var btnCancel = new PellenexButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var btnOk = new PellenexDefaultButton { Text = "OK", DialogResult = DialogResult.OK };
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Controls.Add(btnOk);
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            Controls.Add(txtComment);
            Controls.Add(pnlButtons);
        }

        public string Comment
        {
            get { return txtComment.Text; }
        }
    }
}
