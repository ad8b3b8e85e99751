/*
 * Shows a modal dialog with a system icon, a hand-painted wrapping main instruction, optional
 * content text, a collapsible list of detail lines and up to three buttons. Show builds the form
 * through the private constructor, which fills the controls, then calls BuildForm to set the icon,
 * button captions and results, and the form height. It then shows the form modally and disposes
 * it. The main instruction's height is cached in a field by GetMainInstructionTextSizeF, which
 * both BuildForm and every paint of its panel call. Clicking the show/hide label toggles the
 * detail list and resizes the form, while mouse handlers swap its arrow images.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace Pellenex.UserInterface
{
    public class TaskDialog : Form
    {
        #region Constants
        /// <summary>
        /// The left margin keeps the instruction clear of the 32-pixel icon placed at x=8; both
        /// margins narrow the width the text wraps in, e.g. 444 - 48 - 8 = 388 at the designer
        /// width.
        /// </summary>
        private const int MainInstructionLeftMargin = 48;
        private const int MainInstructionRightMargin = 8;
        #endregion

        #region Private Fields
        private PictureBox imgMain;
        private Panel pnlContent;
        private Label lblContent;
        private Panel pnlExpandedInfo;
        private Label lblExpandedInfo;
        private Panel pnlListBox;
        private Panel pnlButtons;
        private Label lblShowHideDetails;
        private PellenexButton button3;
        private PellenexButton button2;
        private PellenexButton button1;
        private Panel pnlMainInstruction;
        private ImageList imageList1;
        private IContainer components;
        private ListBox listBox1;
        private TaskDialogIcon mainIcon = TaskDialogIcon.Question;
        private TaskDialogButton buttons = TaskDialogButton.YesNoCancel;
        private string mainInstruction = "Main Instruction Text";
        /// <summary>
        /// The same font is used to measure and to draw the instruction, so the measured height
        /// matches what is painted.
        /// </summary>
        private Font mainInstructionFont = new Font("Microsoft Sans Serif", 11.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        /// <summary>
        /// Zero means not yet measured; BuildForm measures only in that case.
        /// </summary>
        private int mainInstructionHeight;
        /// <summary>
        /// Starts false, so the dialog opens with the detail list collapsed.
        /// </summary>
        private bool expanded;
        #endregion

        #region Private Constructors
        private TaskDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Buttons and icon are only stored here and applied later by BuildForm; expandedInfo must
        /// not be null, since its setter enumerates it.
        /// </summary>
        private TaskDialog(string title, string mainInstruction, string content, IEnumerable<string> expandedInfo, TaskDialogButton buttons, TaskDialogIcon mainIcon)
        {
            InitializeComponent();

            Text = title;
            this.mainInstruction = mainInstruction;
            Content = content;
            ExpandedInfo = expandedInfo;
            this.buttons = buttons;
            this.mainIcon = mainIcon;
            pnlButtons.BackColor = PellenexColours.ControlBackgroundColour;
        }
        #endregion

        #region Public Methods
        public static DialogResult Show(IWin32Window owner, string title, string mainInstruction, string content, IEnumerable<string> expandedInfo,
            TaskDialogButton buttons, TaskDialogIcon mainIcon)
        {
            // Overwritten by whichever ShowDialog call runs.
            DialogResult dialogResult = DialogResult.Cancel;
            // The using block disposes the form after ShowDialog returns, since closing a modal
            // form hides it rather than disposing it.
            using (var td = new TaskDialog(title, mainInstruction, content, expandedInfo, buttons, mainIcon))
            {
                // Must follow the constructor, because it reads Content, ExpandedInfo, buttons and
                // mainIcon.
                td.BuildForm();
                // If the handle belongs to another thread, ShowDialog runs there through Invoke
                // and the closure carries the result back.
                if (td.InvokeRequired)
                {
                    td.Invoke(new ThreadStart(delegate
                    {
                        dialogResult = td.ShowDialog(owner);
                    }));
                }
                else
                {
                    dialogResult = td.ShowDialog(owner);
                }
            }

            return dialogResult;
        }

        public static DialogResult Show(IWin32Window owner, string title, string mainInstruction, string content, TaskDialogButton buttons, TaskDialogIcon mainIcon)
        {
            // An empty list hides the show/hide label, and with TaskDialogButton.None the whole
            // button panel.
            return Show(owner, title, mainInstruction, content, new List<string>().AsReadOnly(), buttons, mainIcon);
        }
        #endregion

        #region Private Properties
        private string Content
        {
            set
            {
                lblContent.Text = value;
            }
            get
            {
                return lblContent.Text;
            }
        }

        /// <summary>
        /// The setter appends without clearing; the getter copies the list box items into a new
        /// read-only list on every read.
        /// </summary>
        private IEnumerable<string> ExpandedInfo
        {
            set
            {
                foreach (string s in value)
                {
                    listBox1.Items.Add(s);
                }
            }
            get
            {
                var l = new List<string>();
                foreach (var s in listBox1.Items)
                {
                    l.Add(s.ToString());
                }
                return l.AsReadOnly();
            }
        }
        #endregion

        #region Private Methods
        private void BuildForm()
        {
            // Running total of the visible top-docked panels, which becomes the client height.
            var height = 0;
            //set the icon
            switch (mainIcon)
            {
                case TaskDialogIcon.Information:
                    imgMain.Image = SystemIcons.Information.ToBitmap();
                    break;
                case TaskDialogIcon.Question:
                    imgMain.Image = SystemIcons.Question.ToBitmap();
                    break;
                case TaskDialogIcon.Warning:
                    imgMain.Image = SystemIcons.Warning.ToBitmap();
                    break;
                case TaskDialogIcon.Error:
                    imgMain.Image = SystemIcons.Error.ToBitmap();
                    break;
                // Any other value leaves the picture box empty.
                default:
                    break;
            }

            //main instruction
            if (mainInstructionHeight == 0)
            {
                GetMainInstructionTextSizeF();
            }
            // At least 41 pixels, else measured height plus 16: a measured 20 gives 41, a measured
            // 40 gives 56.
            pnlMainInstruction.Height = Math.Max(41, mainInstructionHeight + 16);
            height += pnlMainInstruction.Height;

            //content text
            pnlContent.Visible = !string.IsNullOrEmpty(Content);

            // Empty content hides the panel and adds no height; otherwise it adds the label height
            // plus 4, e.g. 23 for the designer's 19-pixel label.
            if (!string.IsNullOrEmpty(Content))     //display the detailed text
            {
                pnlContent.Height = lblContent.Height + 4;
                height += pnlContent.Height;
            }

            //expanded info
            pnlExpandedInfo.Visible = false;
            // The show/hide label appears only when there is at least one detail line.
            bool showHideDetails = ExpandedInfo.Count() > 0;
            lblShowHideDetails.Visible = showHideDetails;
            // With the designer list box height of 56 this is 68, counted in the height only when
            // expanded.
            pnlListBox.Height = listBox1.Height + 12;
            pnlListBox.Visible = expanded;
            lblShowHideDetails.Text = expanded ? "Hide details" : "Show details";
            // Index 0 is the plain up arrow shown when expanded, index 3 the plain down arrow
            // shown when collapsed.
            lblShowHideDetails.ImageIndex = expanded ? 0 : 3;

            if (expanded)
            {
                height += pnlListBox.Height;
            }

            //buttons
            switch (buttons)
            {
                case TaskDialogButton.YesNo:
                    button1.Visible = false;
                    button2.Text = "&Yes";
                    button2.DialogResult = DialogResult.Yes;
                    button3.Text = "&No";
                    button3.DialogResult = DialogResult.No;
                    AcceptButton = button2;
                    CancelButton = button3;
                    break;
                case TaskDialogButton.YesNoCancel:
                    button1.Text = "&Yes";
                    button1.DialogResult = DialogResult.Yes;
                    button2.Text = "&No";
                    button2.DialogResult = DialogResult.No;
                    button3.Text = "&Cancel";
                    button3.DialogResult = DialogResult.Cancel;
                    AcceptButton = button1;
                    CancelButton = button3;
                    break;
                case TaskDialogButton.OkCancel:
                    button1.Visible = false;
                    button2.Text = "&OK";
                    button2.DialogResult = DialogResult.OK;
                    button3.Text = "&Cancel";
                    button3.DialogResult = DialogResult.Cancel;
                    AcceptButton = button2;
                    CancelButton = button3;
                    break;
                case TaskDialogButton.Ok:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Text = "&OK";
                    button3.DialogResult = DialogResult.OK;
                    AcceptButton = button3;
                    CancelButton = button3;
                    break;
                // No AcceptButton is set, so only Esc maps to this button, which returns Cancel.
                case TaskDialogButton.Close:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Text = "&Close";
                    button3.DialogResult = DialogResult.Cancel;
                    CancelButton = button3;
                    break;
                case TaskDialogButton.Cancel:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Text = "&Cancel";
                    button3.DialogResult = DialogResult.Cancel;
                    CancelButton = button3;
                    break;
                // No buttons are shown, and ControlBox below is false, so there is no caption
                // close box either.
                case TaskDialogButton.None:
                    button1.Visible = false;
                    button2.Visible = false;
                    button3.Visible = false;
                    break;
                default:
                    break;
            }
            //control box
            ControlBox = buttons == TaskDialogButton.Cancel || buttons == TaskDialogButton.Close || buttons == TaskDialogButton.OkCancel || buttons == TaskDialogButton.YesNoCancel;

            //if there's no expanded info and no buttons, don't show the panel
            if (ExpandedInfo.Count() == 0 && buttons == TaskDialogButton.None)
            {
                pnlButtons.Visible = false;
            }
            else
            {
                height += pnlButtons.Height;
            }
            //set the size
            ClientSize = new Size(ClientSize.Width, height);
        }

        /// <summary>
        /// Measures the instruction wrapped to the panel width minus both margins, with 5000 as a
        /// practical height limit; reading Handle creates the window handle if needed.
        /// </summary>
        private SizeF GetMainInstructionTextSizeF()
        {
            var maxSize = new SizeF(pnlMainInstruction.Width - MainInstructionLeftMargin - MainInstructionRightMargin, 5000);
            var g = Graphics.FromHwnd(Handle);
            var sz = g.MeasureString(mainInstruction, mainInstructionFont, maxSize);
            // The cast truncates, e.g. 37.8 becomes 37.
            mainInstructionHeight = (int)sz.Height;
            return sz;
        }
        #endregion

        #region Private Instance Methods
        /// <summary>
        /// Draws at x=48, y=10 inside a rectangle of the freshly measured size, so wrapping matches
        /// the measurement.
        /// </summary>
        private void PanelMainInstruction_Paint(object sender, PaintEventArgs e)
        {
            var size = GetMainInstructionTextSizeF();

            //quality
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            //text
            e.Graphics.DrawString(mainInstruction, mainInstructionFont, new SolidBrush(PellenexColours.ControlHoverBorderColour),
                new RectangleF(new PointF(MainInstructionLeftMargin, 10), size));
        }

        /// <summary>
        /// Resizes the outer Height by the list panel height rather than rebuilding the layout;
        /// expanding then collapsing restores the original height.
        /// </summary>
        private void LabelShowHideDetails_Click(object sender, EventArgs e)
        {
            expanded = !expanded;
            pnlListBox.Visible = expanded;
            lblShowHideDetails.Text = expanded ? "        Hide details" : "        Show details";
            if (expanded)
            {
                Height += pnlListBox.Height;
            }
            else
            {
                Height -= pnlListBox.Height;
            }
        }

        /// <summary>
        /// Hover images: 1 for the up arrow, 4 for the down arrow.
        /// </summary>
        private void LabelShowHideDetails_MouseEnter(object sender, EventArgs e)
        {
            lblShowHideDetails.ImageIndex = expanded ? 1 : 4;
        }

        private void LabelShowHideDetails_MouseLeave(object sender, EventArgs e)
        {
            lblShowHideDetails.ImageIndex = expanded ? 0 : 3;
        }

        /// <summary>
        /// Click fires before MouseUp, so this shows the hover arrow for the state the click has
        /// just set.
        /// </summary>
        private void LabelShowHideDetails_MouseUp(object sender, MouseEventArgs e)
        {
            lblShowHideDetails.ImageIndex = expanded ? 1 : 4;
        }

        /// <summary>
        /// Pressed images: 2 for the up arrow, 5 for the down arrow.
        /// </summary>
        private void LabelShowHideDetails_MouseDown(object sender, MouseEventArgs e)
        {
            lblShowHideDetails.ImageIndex = expanded ? 2 : 5;
        }
        #endregion

        #region Designer Layout
        /// <summary>
        /// All panels dock to the top and are added last-first, so pnlMainInstruction sits highest
        /// and pnlButtons lowest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TaskDialog));
            this.pnlMainInstruction = new Panel();
            this.imgMain = new PictureBox();
            this.pnlContent = new Panel();
            this.lblContent = new Label();
            this.pnlExpandedInfo = new Panel();
            this.lblExpandedInfo = new Label();
            this.pnlListBox = new Panel();
            this.listBox1 = new ListBox();
            this.pnlButtons = new Panel();
            this.lblShowHideDetails = new Label();
            this.imageList1 = new ImageList(this.components);
            this.button3 = new PellenexButton();
            this.button2 = new PellenexButton();
            this.button1 = new PellenexButton();
            this.pnlMainInstruction.SuspendLayout();
            ((ISupportInitialize)(this.imgMain)).BeginInit();
            this.pnlContent.SuspendLayout();
            this.pnlExpandedInfo.SuspendLayout();
            this.pnlListBox.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainInstruction
            // 
            this.pnlMainInstruction.Controls.Add(this.imgMain);
            this.pnlMainInstruction.Dock = DockStyle.Top;
            this.pnlMainInstruction.Location = new Point(0, 0);
            this.pnlMainInstruction.Name = "pnlMainInstruction";
            this.pnlMainInstruction.Size = new Size(444, 45);
            this.pnlMainInstruction.TabIndex = 0;
            this.pnlMainInstruction.Paint += new PaintEventHandler(this.PanelMainInstruction_Paint);
            // 
            // imgMain
            // 
            this.imgMain.Location = new Point(8, 8);
            this.imgMain.Name = "imgMain";
            this.imgMain.Size = new Size(32, 32);
            this.imgMain.TabIndex = 0;
            this.imgMain.TabStop = false;
            // 
            // pnlContent
            // 
            this.pnlContent.Controls.Add(this.lblContent);
            this.pnlContent.Dock = DockStyle.Top;
            this.pnlContent.Location = new Point(0, 45);
            this.pnlContent.Name = "pnlContent";
            this.pnlContent.Size = new Size(444, 30);
            this.pnlContent.TabIndex = 1;
            // 
            // lblContent
            // 
            this.lblContent.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblContent.Location = new Point(50, 0);
            this.lblContent.Name = "lblContent";
            this.lblContent.Size = new Size(389, 19);
            this.lblContent.TabIndex = 0;
            this.lblContent.Text = "lblContent";
            // 
            // pnlExpandedInfo
            // 
            this.pnlExpandedInfo.Controls.Add(this.lblExpandedInfo);
            this.pnlExpandedInfo.Dock = DockStyle.Top;
            this.pnlExpandedInfo.Location = new Point(0, 75);
            this.pnlExpandedInfo.Name = "pnlExpandedInfo";
            this.pnlExpandedInfo.Size = new Size(444, 30);
            this.pnlExpandedInfo.TabIndex = 2;
            // 
            // lblExpandedInfo
            // 
            this.lblExpandedInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblExpandedInfo.Location = new Point(50, 0);
            this.lblExpandedInfo.Name = "lblExpandedInfo";
            this.lblExpandedInfo.Size = new Size(389, 19);
            this.lblExpandedInfo.TabIndex = 0;
            this.lblExpandedInfo.Text = "lblExpandedInfo";
            // 
            // pnlListBox
            // 
            this.pnlListBox.Controls.Add(this.listBox1);
            this.pnlListBox.Dock = DockStyle.Top;
            this.pnlListBox.Location = new Point(0, 105);
            this.pnlListBox.Name = "pnlListBox";
            this.pnlListBox.Size = new Size(444, 71);
            this.pnlListBox.TabIndex = 3;
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new Point(53, 6);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(386, 56);
            this.listBox1.TabIndex = 0;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblShowHideDetails);
            this.pnlButtons.Controls.Add(this.button3);
            this.pnlButtons.Controls.Add(this.button2);
            this.pnlButtons.Controls.Add(this.button1);
            this.pnlButtons.Dock = DockStyle.Top;
            this.pnlButtons.Location = new Point(0, 176);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(444, 39);
            this.pnlButtons.TabIndex = 4;
            // 
            // lblShowHideDetails
            // 
            this.lblShowHideDetails.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblShowHideDetails.ImageAlign = ContentAlignment.MiddleLeft;
            this.lblShowHideDetails.ImageIndex = 3;
            this.lblShowHideDetails.ImageList = this.imageList1;
            this.lblShowHideDetails.Location = new Point(8, 11);
            this.lblShowHideDetails.Name = "lblShowHideDetails";
            this.lblShowHideDetails.Size = new Size(95, 19);
            this.lblShowHideDetails.TabIndex = 3;
            this.lblShowHideDetails.Text = "Show details";
            this.lblShowHideDetails.TextAlign = ContentAlignment.MiddleRight;
            this.lblShowHideDetails.MouseLeave += new EventHandler(this.LabelShowHideDetails_MouseLeave);
            this.lblShowHideDetails.Click += new EventHandler(this.LabelShowHideDetails_Click);
            this.lblShowHideDetails.MouseDown += new MouseEventHandler(this.LabelShowHideDetails_MouseDown);
            this.lblShowHideDetails.MouseUp += new MouseEventHandler(this.LabelShowHideDetails_MouseUp);
            this.lblShowHideDetails.MouseEnter += new EventHandler(this.LabelShowHideDetails_MouseEnter);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "arrow_up_bw.bmp");
            this.imageList1.Images.SetKeyName(1, "arrow_up_color.bmp");
            this.imageList1.Images.SetKeyName(2, "arrow_up_color_pressed.bmp");
            this.imageList1.Images.SetKeyName(3, "arrow_down_bw.bmp");
            this.imageList1.Images.SetKeyName(4, "arrow_down_color.bmp");
            this.imageList1.Images.SetKeyName(5, "arrow_down_color_pressed.bmp");
            this.imageList1.Images.SetKeyName(6, "green_arrow.bmp");
            // 
            // button3
            // 
            this.button3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button3.FlatStyle = FlatStyle.Flat;
            this.button3.Location = new Point(364, 6);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 2;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Location = new Point(283, 6);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Location = new Point(202, 6);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // TaskDialog
            // 
            this.BackColor = SystemColors.Window;
            this.ClientSize = new Size(444, 276);
            this.Controls.Add(this.pnlButtons);
            this.Controls.Add(this.pnlListBox);
            this.Controls.Add(this.pnlExpandedInfo);
            this.Controls.Add(this.pnlContent);
            this.Controls.Add(this.pnlMainInstruction);
            this.Font = new Font("Segoe UI", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.pnlMainInstruction.ResumeLayout(false);
            ((ISupportInitialize)(this.imgMain)).EndInit();
            this.pnlContent.ResumeLayout(false);
            this.pnlExpandedInfo.ResumeLayout(false);
            this.pnlListBox.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
