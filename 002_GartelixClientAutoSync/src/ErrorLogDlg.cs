/*
 * Lists the file errors recorded for one sync job, reads them from a per-job SQLite file under the
 * application data path, and lets the user inspect, sort, and delete them. The constructor only
 * builds the database path; the wrapper is created lazily through FileErrorDB, and rows are loaded
 * in the Load handler. Each row keeps its AutoBackupErrorItem in Tag, which the selection handler
 * uses to look up the long description. The clear buttons delete by the full path held in the
 * fifth subitem. JobPanelListBox is a separate list control that paints selection fills and
 * borders behind its vertically stacked panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Globalization;

using Galvilix.Utility;
using Galvilix.DataClad.Utility;

namespace Gartelix.Client.AutoSync
{
	public class ErrorLogDlg : System.Windows.Forms.Form
	{
        private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Client.AutoSync.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Shared sort state. The column-click handler changes its column and order, and the
        /// clear-all handler detaches it while rows are being removed.
        /// </summary>
        private ErrorLogColumnSorter lvwColumnSorter;
        private SQLiteFileError mFileErrorDB;
        private AutoSyncMonitorShell mShell;
        private String mJobId = String.Empty;
        private String mJobIdPath = String.Empty;
        /// <summary>
        /// When true, checking the hide-transient box shows no message.
        /// </summary>
        private bool mIgnoreCheck = false;
        private Galvilix.Utility.ListViewItemHover mListView;
		private System.Windows.Forms.ColumnHeader mErrorColumm;
		private System.Windows.Forms.ColumnHeader mErrorDescriptionColumn;
		private System.Windows.Forms.ColumnHeader mFilePathColumn;
		private System.Windows.Forms.ImageList mErrorImageList;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ColumnHeader mFileNameColumn;
		private System.Windows.Forms.Button mCloseButton;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button mClearCheckedButton;
		private System.Windows.Forms.Button mClearAllButton;
		private System.Windows.Forms.ToolTip mListViewToolTip;
		private System.Windows.Forms.ColumnHeader mErrorTimeColumn;
		private System.Windows.Forms.TextBox mLongDescriptionLabel;
        private System.Windows.Forms.PictureBox mLogoPic;
        private CheckBox mHideTransientCheckBox;
		private System.ComponentModel.IContainer components;

		public ErrorLogDlg(AutoSyncMonitorShell shell, String jobId, String jobName)
		{
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
            InitializeComponent();
            DoBranding();
			mShell = shell;
            mJobId = jobId;
            mJobIdPath = ConfigManager.Instance.AppDataPath(String.Empty);
            // Example: jobId "J1" gives <appdata path>\instances\J1\J1-errors.db3. The id is
            // joined into the path exactly as passed.
            mJobIdPath += @"\instances\" + jobId + @"\" + jobId + @"-errors.db3";
            DBG.INFO("***** " + mJobIdPath);
            // The title loaded from resources is used as a format string, and the job name is
            // inserted into it.
            Text = String.Format(Text, jobName);
            lvwColumnSorter = new ErrorLogColumnSorter();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorLogDlg));
            this.mListView = new Galvilix.Utility.ListViewItemHover();
            this.mErrorColumm = new System.Windows.Forms.ColumnHeader();
            this.mErrorTimeColumn = new System.Windows.Forms.ColumnHeader();
            this.mErrorDescriptionColumn = new System.Windows.Forms.ColumnHeader();
            this.mFileNameColumn = new System.Windows.Forms.ColumnHeader();
            this.mFilePathColumn = new System.Windows.Forms.ColumnHeader();
            this.mErrorImageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mLongDescriptionLabel = new System.Windows.Forms.TextBox();
            this.mCloseButton = new System.Windows.Forms.Button();
            this.mClearCheckedButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.mClearAllButton = new System.Windows.Forms.Button();
            this.mListViewToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mLogoPic = new System.Windows.Forms.PictureBox();
            this.mHideTransientCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mListView
            // 
            resources.ApplyResources(this.mListView, "mListView");
            this.mListView.AutoArrange = false;
            this.mListView.CheckBoxes = true;
            this.mListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mErrorColumm,
            this.mErrorTimeColumn,
            this.mErrorDescriptionColumn,
            this.mFileNameColumn,
            this.mFilePathColumn});
            this.mListView.FullRowSelect = true;
            this.mListView.HideSelection = false;
            this.mListView.MultiSelect = false;
            this.mListView.Name = "mListView";
            this.mListView.SmallImageList = this.mErrorImageList;
            this.mListView.UseCompatibleStateImageBehavior = false;
            this.mListView.View = System.Windows.Forms.View.Details;
            this.mListView.Resize += new System.EventHandler(this.mListView_Resize);
            this.mListView.SelectedIndexChanged += new System.EventHandler(this.mListView_SelectedIndexChanged);
            this.mListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.mListView_ColumnClick);
            this.mListView.ItemHover += new Galvilix.Utility.ListViewItemHover.ItemHoverEventHandler(this.mListView_ItemHover);
            // 
            // mErrorColumm
            // 
            resources.ApplyResources(this.mErrorColumm, "mErrorColumm");
            // 
            // mErrorTimeColumn
            // 
            resources.ApplyResources(this.mErrorTimeColumn, "mErrorTimeColumn");
            // 
            // mErrorDescriptionColumn
            // 
            resources.ApplyResources(this.mErrorDescriptionColumn, "mErrorDescriptionColumn");
            // 
            // mFileNameColumn
            // 
            resources.ApplyResources(this.mFileNameColumn, "mFileNameColumn");
            // 
            // mFilePathColumn
            // 
            resources.ApplyResources(this.mFilePathColumn, "mFilePathColumn");
            // 
            // mErrorImageList
            // 
            this.mErrorImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mErrorImageList.ImageStream")));
            this.mErrorImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mErrorImageList.Images.SetKeyName(0, "");
            this.mErrorImageList.Images.SetKeyName(1, "");
            this.mErrorImageList.Images.SetKeyName(2, "");
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.mLongDescriptionLabel);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // mLongDescriptionLabel
            // 
            this.mLongDescriptionLabel.AcceptsReturn = true;
            this.mLongDescriptionLabel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.mLongDescriptionLabel, "mLongDescriptionLabel");
            this.mLongDescriptionLabel.Name = "mLongDescriptionLabel";
            this.mLongDescriptionLabel.ReadOnly = true;
            // 
            // mCloseButton
            // 
            resources.ApplyResources(this.mCloseButton, "mCloseButton");
            this.mCloseButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCloseButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mCloseButton.FlatAppearance.BorderSize = 0;
            this.mCloseButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mCloseButton.Name = "mCloseButton";
            this.mCloseButton.UseVisualStyleBackColor = false;
            // 
            // mClearCheckedButton
            // 
            resources.ApplyResources(this.mClearCheckedButton, "mClearCheckedButton");
            this.mClearCheckedButton.BackColor = System.Drawing.SystemColors.Control;
            this.mClearCheckedButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mClearCheckedButton.FlatAppearance.BorderSize = 0;
            this.mClearCheckedButton.Name = "mClearCheckedButton";
            this.mClearCheckedButton.UseVisualStyleBackColor = false;
            this.mClearCheckedButton.Click += new System.EventHandler(this.mClearButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // mClearAllButton
            // 
            resources.ApplyResources(this.mClearAllButton, "mClearAllButton");
            this.mClearAllButton.BackColor = System.Drawing.SystemColors.Control;
            this.mClearAllButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mClearAllButton.FlatAppearance.BorderSize = 0;
            this.mClearAllButton.Name = "mClearAllButton";
            this.mClearAllButton.UseVisualStyleBackColor = false;
            this.mClearAllButton.Click += new System.EventHandler(this.mClearAllButton_Click);
            // 
            // mListViewToolTip
            // 
            this.mListViewToolTip.AutoPopDelay = 5000;
            this.mListViewToolTip.InitialDelay = 1000;
            this.mListViewToolTip.ReshowDelay = 500;
            // 
            // mLogoPic
            // 
            this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
            this.mLogoPic.ErrorImage = null;
            resources.ApplyResources(this.mLogoPic, "mLogoPic");
            this.mLogoPic.InitialImage = null;
            this.mLogoPic.Name = "mLogoPic";
            this.mLogoPic.TabStop = false;
            // 
            // mHideTransientCheckBox
            // 
            resources.ApplyResources(this.mHideTransientCheckBox, "mHideTransientCheckBox");
            this.mHideTransientCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mHideTransientCheckBox.Name = "mHideTransientCheckBox";
            this.mHideTransientCheckBox.UseVisualStyleBackColor = false;
            this.mHideTransientCheckBox.CheckedChanged += new System.EventHandler(this.mHideTransientCheckBox_CheckedChanged);
            // 
            // ErrorLogDlg
            // 
            this.AcceptButton = this.mCloseButton;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.mHideTransientCheckBox);
            this.Controls.Add(this.mLogoPic);
            this.Controls.Add(this.mClearAllButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mClearCheckedButton);
            this.Controls.Add(this.mCloseButton);
            this.Controls.Add(this.mListView);
            this.Controls.Add(this.groupBox1);
            this.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Name = "ErrorLogDlg";
            this.Load += new System.EventHandler(this.ErrorLogDlg_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private void DoBranding()
        {
            Branding oBranding = Branding.Instance;
            oBranding.SetFont(this);
            oBranding.SetWindowIcon(this, Branding.IconType.LIGHT);
            bool bCustom = oBranding.SetWindowBackground(this);
            if (bCustom == true)
            {
                oBranding.SetRegularTextColor(label1);
                oBranding.SetRegularTextColor(groupBox1);
                oBranding.SetRegularTextColor(mHideTransientCheckBox);
            }
            oBranding.SetImage(mLogoPic, Branding.ImageType.PERSONAL_DISPLAY_LOGO);
            oBranding.SetButton(mClearCheckedButton);
            oBranding.SetButton(mClearAllButton);
            oBranding.SetButton(mCloseButton);
            label1.Text = String.Format(label1.Text, oBranding.GetName(Branding.NameType.SHORT));
        }

        /// <summary>
        /// The SQLite wrapper is constructed on first access, and later calls reuse the same
        /// instance. Nothing touches the database until errors are loaded or removed.
        /// </summary>
        private SQLiteFileError FileErrorDB
        {
            get 
            { 
                if(mFileErrorDB == null)
                    mFileErrorDB = new SQLiteFileError(mJobIdPath);
                return mFileErrorDB;
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch: it clears the rows, reads every stored error, and only
        /// then reattaches the sorter, which sorts the filled list once. BeginUpdate and EndUpdate
        /// suppress repainting in between.
        /// </summary>
        private void LoadErrors()
        {
            mListView.BeginUpdate(); 
            mListView.Items.Clear();


            ArrayList errorItems = FileErrorDB.GetAll();

            foreach(AutoBackupErrorItem item in errorItems)
            {
                AddItemToListView(item);
            }

            mListView.ListViewItemSorter = this.lvwColumnSorter;

            mListView.EndUpdate();
        }

        /// <summary>
        /// Builds five cells: the icon column is left blank, followed by the timestamp,
        /// description, file name and full path. Indexes used in the error definition row: 1 is the
        /// image index, 2 the short text, 3 the long-text format.
        /// </summary>
        private void AddItemToListView(AutoBackupErrorItem item)
        {
            String[] arr = new String[5];
     
            DataRow drowError = null;
            drowError = ErrorDefinitions.Instance.Select(item.ErrorID.ToString());
            ErrorDefinitions.FileErrorResultCode errorCode = (ErrorDefinitions.FileErrorResultCode) item.ErrorID;

            arr[0] = string.Empty;

            // The timestamp uses the "G" pattern of the configured UI culture rather than the
            // thread culture.
            System.Globalization.CultureInfo cultureUI = new System.Globalization.CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);
            arr[1] = item.FileTimeStamp.ToString("G", cultureUI);
            // If a definition exists and has an image index, the cell shows its short text
            // followed by the id, e.g. "text (5)". Otherwise it shows the enum name of the id,
            // which for an id with no enum member is just the number.
            if (drowError != null && drowError[1] != DBNull.Value)
            {
                arr[2] = String.Format("{0} ({1})", drowError[2].ToString(), item.ErrorID);
            }
            else
            {
                arr[2] = errorCode.ToString();
            }
            arr[3] = System.IO.Path.GetFileName(item.FileName);     // strip out UNC path;
            // The clear handlers pass this full-path text to the store's Remove, so it acts as the
            // deletion key.
            arr[4] = item.FileName;  // full path

            ListViewItem listViewItem;


            if(drowError != null && drowError[1] != DBNull.Value)
            {
                // The definition's image index selects one of the images in mErrorImageList for
                // the row.
                listViewItem = new ListViewItem(arr, (int) drowError[1]);
            }
            else
            {
                listViewItem = new ListViewItem(arr);
            }

            listViewItem.Tag = item;

            mListView.Items.Add(listViewItem);
        }

        private void ErrorLogDlg_Load(object sender, EventArgs e)
        {
            LoadErrors();

            // Selecting the first row raises SelectedIndexChanged, so the description box is
            // already filled when the dialog opens.
            if (mListView.Items.Count > 0)
            {
                mListView.Items[0].Selected = true;
            }
        }

        private void mListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is cleared first, so a deselection, a null Tag or an unknown error id leaves
            // it empty.
            mLongDescriptionLabel.Text = String.Empty;

            ListView lv = (ListView) sender;

            if (lv.SelectedItems.Count > 0)
            {
                DataRow drowError = null;
                AutoBackupErrorItem item = (AutoBackupErrorItem) lv.SelectedItems[0].Tag;
                if (item != null)
                {
                    drowError = ErrorDefinitions.Instance.Select(item.ErrorID.ToString());
               
                    if (drowError != null)
                    {
                        String longDescription;
                        // The long text is itself a format string, and its placeholder receives
                        // the shell's product name. A null column gives an empty description, but
                        // the item's own text is still shown above it.
                        longDescription = (drowError[3] != DBNull.Value) ? String.Format(drowError[3].ToString(), mShell.mProductName) : String.Empty;
                        mLongDescriptionLabel.Text = String.Format("{0}\r\n\r\n{1}", item.ToString(), longDescription);
                    }
                }
            }

        }

        private void mListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                lvwColumnSorter.SortColumn = e.Column;
                lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            mListView.Sort();
        }

        private void mListView_ItemHover(object sender, ListViewItemHover.ItemHoverEventArgs e)
        {
            if (e.ItemTextInvisible == true)
            {
                // The tooltip is set only when the hovered cell's text is cut off. Otherwise it is
                // cleared, so a tip left over from another cell is not shown.
                String strText = mListView.Items[e.Item].SubItems[e.SubItem].Text;
                mListViewToolTip.SetToolTip(mListView, strText);
            }
            else
            {
                mListViewToolTip.SetToolTip(mListView, String.Empty);
            }
        }

        private void mListView_Resize(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            Form parentForm = ctrl.FindForm();

            // When the form is maximised, every column with a positive width is set to -2, which
            // WinForms treats as autosize to fit the header. Zero-width columns stay hidden.
            if (parentForm.WindowState == FormWindowState.Maximized)
            {
                for (int i = 0; i < mListView.Columns.Count; i++)
                {
                    if (mListView.Columns[i].Width > 0)
                    {
                         mListView.Columns[i].Width = -2; 
                    }

                }
            }
            else
            {
                // Otherwise, the width left after the icon column is split 25/15/30 percent, and
                // -2 lets the path column fill the rest. Example: list 820, icon column 20, leaves
                // 800, giving time 200, description 120 and file name 240.
                int iTotalWidth = mListView.Width - mErrorColumm.Width;
                this.mErrorTimeColumn.Width = (int)(iTotalWidth * .25);
                this.mErrorDescriptionColumn.Width = (int)(iTotalWidth * .15);
                this.mFileNameColumn.Width = (int)(iTotalWidth * .30);
                this.mFilePathColumn.Width = -2;                
            }
        }

        private void mClearButton_Click(object sender, EventArgs e)
        {
          
            if (mListView.CheckedItems.Count > 0)
            {
                // The checked items are copied into an ArrayList first, because removing rows
                // while enumerating the live CheckedItems collection would invalidate the
                // enumeration.
                foreach (ListViewItem item in new ArrayList(mListView.CheckedItems))
                {
                    // Each entry is deleted from the store before its row is removed, keyed by the
                    // full-path subitem.
                    FileErrorDB.Remove(item.SubItems[4].Text);
                    mListView.Items.Remove(item);
                }
            }
        }

        private void mClearAllButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // The sorter is detached and repainting is suspended during the bulk removal. The
                // finally block restores both, and the cursor, even if a database removal throws.
                mListView.ListViewItemSorter = null;
                mListView.BeginUpdate();

                foreach (ListViewItem item in new ArrayList(mListView.Items))
                {
                    FileErrorDB.Remove(item.SubItems[4].Text);
                    mListView.Items.Remove(item);
                }
            }
            finally
            {
                mListView.EndUpdate();
                mListView.ListViewItemSorter = this.lvwColumnSorter;
                this.Cursor = Cursors.Default;
            }
        }

        private void mHideTransientCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only shows an informational message when the box becomes checked. Nothing in this
            // handler filters or reloads the list.
            if (!this.mIgnoreCheck && this.mHideTransientCheckBox.Checked)
            {
                MessageBox.Show(this, this.resourcesFormStrings.GetString("HideTransientErrorsMsg.Text"),
                    this.resourcesFormStrings.GetString("HideTransientErrorsCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }

    /// <summary>
    /// A PanelListBox whose child panels are separated by a 2-pixel border.
    /// </summary>
    public class JobPanelListBox : Galvilix.DataClad.UI.PanelListBox
    {
        public JobPanelListBox()
        {
            this.Border = 2;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // ypos is the running top of each panel. Each panel occupies its height plus twice the
            // border, so with border 2, panels 40 and 50 high start at 0 and 44.
            int ypos = 0;

            base.OnPaintBackground(pevent);

            foreach (System.Windows.Forms.UserControl c in base.Controls)
            {
                // The selected index is range-checked before indexing Controls, so an index of -1
                // or an out-of-range index paints no fill.
                if ((this.mSelectedPanelIndex >= 0) && (this.mSelectedPanelIndex < base.Controls.Count) && (c == base.Controls[this.mSelectedPanelIndex]))
                {
                    // The fill covers the selected panel plus its border on both sides.
                    // AutoScrollPosition.Y is zero or negative, so adding it moves the rectangle
                    // up with scrolling.
                    pevent.Graphics.FillRectangle(this.mSelectedBrush, 0, ypos + this.AutoScrollPosition.Y, c.Width + (this.Border * 2), c.Height + (this.Border * 2));
                }
                else if (mDrawBorder)
                {
                    // Unselected panels get a one-pixel outline just outside the panel, but only
                    // when mDrawBorder is set.
                    pevent.Graphics.DrawRectangle(this.mBlackPen, this.Border - 1, ypos + this.AutoScrollPosition.Y + this.Border - 1, c.Width + 1, c.Height + 1);
                }

                ypos += (c.Height + (this.Border * 2));
            }
        }
    }
}
