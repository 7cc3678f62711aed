/*
 * Shows a dialog that edits a CustomWINSSettings object describing how export file names are
 * built, and provides the static CreateFileName that builds such names. The constructor copies the
 * settings into the controls. Each control that affects the name is wired to
 * UpdateExampleFilename, which feeds sample values to CreateFileName and shows the result in
 * lblFilename. OK and Cancel both run btnClose_Click, which copies the control values back into
 * the settings object only when the result is OK. An exception type for failed WINS imports is
 * declared alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using PrimeWorks.PlugIn;
using PrimeWorks.CommonLib;
using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{

    /// <summary>
    /// Exception that occurs when there is an exception while import WINS data
    /// </summary>
    public class ImportWINSException : ApplicationException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strMessage">Error message</param>
        public ImportWINSException(string strMessage) : base(strMessage) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strMessage">Error message</param>
        /// <param name="innerException">Original exception</param>
        public ImportWINSException(string strMessage, Exception innerException)
            : base(strMessage, innerException) { }
	 
    }

    public class AdvancedSetupForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static so that the static CreateFileName can compare date-format labels; it also
        /// supplies the localized word that stands in for a space separator.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = 
            new System.Resources.ResourceManager("Valmebex.WINSFormat.Language", 
                                                 System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// Read by the constructor and written by btnClose_Click on OK; the handlers read only the
        /// controls.
        /// </summary>
        private CustomWINSSettings m_objCustomWINSSettings;
        private GroupBox groupBox1;
        private Label label3;
        private ComboBox cboExtension;
        private Label label2;
        private CheckBox chkDate;
        private CheckBox chkChannel;
        private CheckBox chkSiteName;
        private CheckBox chkSiteID;
        private NumericUpDown spnNumCharacters;
        private Label label4;
        private LabelEx lblFilename;
        private Button btnClose;
        private ComboBox cbpSeparator;
        private Label label5;
        private ComboBox cboDate;
        private ComboBox cboNoData;
        private Button btnCancel;
        private Label lblNoOfCharacters;
        private NumericUpDown spnNoOfDays;
        private Label lblNoOfDays;
        private CheckBox chkAlterChannel;
        private System.ComponentModel.Container components;

        
        public AdvancedSetupForm(IPlugInFileFormat objPlugInFileFormat, 
                                 ref CustomWINSSettings objCustomWINSSettings,
                                 bool a_bAutoExport)
		{
            m_objCustomWINSSettings = objCustomWINSSettings;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // import extension
            cboExtension.Items.Clear();
            foreach (string ext in objPlugInFileFormat.FileExtensions)
                cboExtension.Items.Add(ext);
            // Text is assigned after the list is filled, so a stored extension that is not in the
            // list still shows; the change also runs UpdateExampleFilename through TextChanged,
            // which adds the leading dot.
            cboExtension.Text = m_objCustomWINSSettings.DefaultExtension;

            spnNumCharacters.Value = m_objCustomWINSSettings.SiteIDLength;

            // A literal space would be invisible in the combo, so each space is shown as the
            // localized space word, e.g. a stored " " shows as that word alone.
            string strSeparator = m_objCustomWINSSettings.FileNameSeparator.Replace(" ", resourceManager.GetString("sr[Space]"));
            // FindStringExact gives -1 when there is no match. The text is then set directly, so a
            // custom separator still appears, while an empty one leaves the box blank.
            cbpSeparator.SelectedIndex = cbpSeparator.FindStringExact(strSeparator);
            if (cbpSeparator.SelectedIndex == -1 && strSeparator.Length > 0)
                cbpSeparator.Text = strSeparator;

            cboDate.SelectedIndex = cboDate.FindStringExact(m_objCustomWINSSettings.DateFormat);
            cboNoData.Text = m_objCustomWINSSettings.NoDataValue;
            // Each checkbox mirrors one bit of FormatFlags, tested by masking and comparing with
            // that bit.
            chkSiteName.Checked = (m_objCustomWINSSettings.FormatFlags & CustomWINSSettings.FileFormatFlags.SiteName) == CustomWINSSettings.FileFormatFlags.SiteName;
            chkSiteID.Checked = (m_objCustomWINSSettings.FormatFlags & CustomWINSSettings.FileFormatFlags.SiteID) == CustomWINSSettings.FileFormatFlags.SiteID;
            chkChannel.Checked = (m_objCustomWINSSettings.FormatFlags & CustomWINSSettings.FileFormatFlags.Channel) == CustomWINSSettings.FileFormatFlags.Channel;
            chkDate.Checked = (m_objCustomWINSSettings.FormatFlags & CustomWINSSettings.FileFormatFlags.Date) == CustomWINSSettings.FileFormatFlags.Date;

            // The number of days applies only to automatic export. Otherwise the field stays
            // disabled and the stored value is not loaded, so the spinner keeps its designer
            // default of 14 and OK leaves the stored value as it is.
            spnNoOfDays.Enabled = lblNoOfDays.Enabled = a_bAutoExport;
            if (spnNoOfDays.Enabled)
                spnNoOfDays.Value = m_objCustomWINSSettings.NumberOfDays;

            chkAlterChannel.Checked = m_objCustomWINSSettings.AlterChannel;
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows
        /// <summary>
        /// Designer code: texts, items and layout come from the form's resources. spnNoOfDays
        /// allows 0 to 365 (default 14) and spnNumCharacters 2 to 10 (default 5). Because the
        /// combos are sorted, item order follows the text and not the resource order.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSetupForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkAlterChannel = new System.Windows.Forms.CheckBox();
            this.spnNoOfDays = new System.Windows.Forms.NumericUpDown();
            this.lblNoOfDays = new System.Windows.Forms.Label();
            this.cbpSeparator = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblFilename = new PrimeWorks.CommonLib.LabelEx();
            this.cboDate = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cboExtension = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkDate = new System.Windows.Forms.CheckBox();
            this.chkChannel = new System.Windows.Forms.CheckBox();
            this.chkSiteName = new System.Windows.Forms.CheckBox();
            this.chkSiteID = new System.Windows.Forms.CheckBox();
            this.lblNoOfCharacters = new System.Windows.Forms.Label();
            this.spnNumCharacters = new System.Windows.Forms.NumericUpDown();
            this.cboNoData = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spnNoOfDays)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnNumCharacters)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.chkAlterChannel);
            this.groupBox1.Controls.Add(this.spnNoOfDays);
            this.groupBox1.Controls.Add(this.lblNoOfDays);
            this.groupBox1.Controls.Add(this.cbpSeparator);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lblFilename);
            this.groupBox1.Controls.Add(this.cboDate);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cboExtension);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.chkDate);
            this.groupBox1.Controls.Add(this.chkChannel);
            this.groupBox1.Controls.Add(this.chkSiteName);
            this.groupBox1.Controls.Add(this.chkSiteID);
            this.groupBox1.Controls.Add(this.lblNoOfCharacters);
            this.groupBox1.Controls.Add(this.spnNumCharacters);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // chkAlterChannel
            // 
            this.chkAlterChannel.AccessibleDescription = null;
            this.chkAlterChannel.AccessibleName = null;
            resources.ApplyResources(this.chkAlterChannel, "chkAlterChannel");
            this.chkAlterChannel.BackgroundImage = null;
            this.chkAlterChannel.Font = null;
            this.chkAlterChannel.Name = "chkAlterChannel";
            this.chkAlterChannel.UseVisualStyleBackColor = true;
            this.chkAlterChannel.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // spnNoOfDays
            // 
            this.spnNoOfDays.AccessibleDescription = null;
            this.spnNoOfDays.AccessibleName = null;
            resources.ApplyResources(this.spnNoOfDays, "spnNoOfDays");
            this.spnNoOfDays.Font = null;
            this.spnNoOfDays.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.spnNoOfDays.Name = "spnNoOfDays";
            this.spnNoOfDays.Value = new decimal(new int[] {
            14,
            0,
            0,
            0});
            // 
            // lblNoOfDays
            // 
            this.lblNoOfDays.AccessibleDescription = null;
            this.lblNoOfDays.AccessibleName = null;
            resources.ApplyResources(this.lblNoOfDays, "lblNoOfDays");
            this.lblNoOfDays.Font = null;
            this.lblNoOfDays.Name = "lblNoOfDays";
            // 
            // cbpSeparator
            // 
            this.cbpSeparator.AccessibleDescription = null;
            this.cbpSeparator.AccessibleName = null;
            resources.ApplyResources(this.cbpSeparator, "cbpSeparator");
            this.cbpSeparator.BackgroundImage = null;
            this.cbpSeparator.Font = null;
            this.cbpSeparator.Items.AddRange(new object[] {
            resources.GetString("cbpSeparator.Items"),
            resources.GetString("cbpSeparator.Items1"),
            resources.GetString("cbpSeparator.Items2"),
            resources.GetString("cbpSeparator.Items3")});
            this.cbpSeparator.Name = "cbpSeparator";
            this.cbpSeparator.Sorted = true;
            this.cbpSeparator.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateFileNameKeyPress);
            this.cbpSeparator.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // lblFilename
            // 
            this.lblFilename.AccessibleDescription = null;
            this.lblFilename.AccessibleName = null;
            resources.ApplyResources(this.lblFilename, "lblFilename");
            this.lblFilename.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblFilename.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFilename.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lblFilename.Name = "lblFilename";
            // 
            // cboDate
            // 
            this.cboDate.AccessibleDescription = null;
            this.cboDate.AccessibleName = null;
            resources.ApplyResources(this.cboDate, "cboDate");
            this.cboDate.BackgroundImage = null;
            this.cboDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDate.Font = null;
            this.cboDate.Items.AddRange(new object[] {
            resources.GetString("cboDate.Items"),
            resources.GetString("cboDate.Items1"),
            resources.GetString("cboDate.Items2")});
            this.cboDate.Name = "cboDate";
            this.cboDate.Sorted = true;
            this.cboDate.SelectedIndexChanged += new System.EventHandler(this.UpdateExampleFilename);
            this.cboDate.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // cboExtension
            // 
            this.cboExtension.AccessibleDescription = null;
            this.cboExtension.AccessibleName = null;
            resources.ApplyResources(this.cboExtension, "cboExtension");
            this.cboExtension.BackgroundImage = null;
            this.cboExtension.Font = null;
            this.cboExtension.Name = "cboExtension";
            this.cboExtension.Sorted = true;
            this.cboExtension.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateFileNameKeyPress);
            this.cboExtension.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // chkDate
            // 
            this.chkDate.AccessibleDescription = null;
            this.chkDate.AccessibleName = null;
            resources.ApplyResources(this.chkDate, "chkDate");
            this.chkDate.BackgroundImage = null;
            this.chkDate.Font = null;
            this.chkDate.Name = "chkDate";
            this.chkDate.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkChannel
            // 
            this.chkChannel.AccessibleDescription = null;
            this.chkChannel.AccessibleName = null;
            resources.ApplyResources(this.chkChannel, "chkChannel");
            this.chkChannel.BackgroundImage = null;
            this.chkChannel.Checked = true;
            this.chkChannel.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkChannel.Font = null;
            this.chkChannel.Name = "chkChannel";
            this.chkChannel.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkSiteName
            // 
            this.chkSiteName.AccessibleDescription = null;
            this.chkSiteName.AccessibleName = null;
            resources.ApplyResources(this.chkSiteName, "chkSiteName");
            this.chkSiteName.BackgroundImage = null;
            this.chkSiteName.Checked = true;
            this.chkSiteName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSiteName.Font = null;
            this.chkSiteName.Name = "chkSiteName";
            this.chkSiteName.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkSiteID
            // 
            this.chkSiteID.AccessibleDescription = null;
            this.chkSiteID.AccessibleName = null;
            resources.ApplyResources(this.chkSiteID, "chkSiteID");
            this.chkSiteID.BackgroundImage = null;
            this.chkSiteID.Font = null;
            this.chkSiteID.Name = "chkSiteID";
            this.chkSiteID.CheckedChanged += new System.EventHandler(this.chkSiteID_CheckedChanged);
            // 
            // lblNoOfCharacters
            // 
            this.lblNoOfCharacters.AccessibleDescription = null;
            this.lblNoOfCharacters.AccessibleName = null;
            resources.ApplyResources(this.lblNoOfCharacters, "lblNoOfCharacters");
            this.lblNoOfCharacters.Font = null;
            this.lblNoOfCharacters.Name = "lblNoOfCharacters";
            // 
            // spnNumCharacters
            // 
            this.spnNumCharacters.AccessibleDescription = null;
            this.spnNumCharacters.AccessibleName = null;
            resources.ApplyResources(this.spnNumCharacters, "spnNumCharacters");
            this.spnNumCharacters.Font = null;
            this.spnNumCharacters.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.spnNumCharacters.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.spnNumCharacters.Name = "spnNumCharacters";
            this.spnNumCharacters.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.spnNumCharacters.ValueChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // cboNoData
            // 
            this.cboNoData.AccessibleDescription = null;
            this.cboNoData.AccessibleName = null;
            resources.ApplyResources(this.cboNoData, "cboNoData");
            this.cboNoData.BackgroundImage = null;
            this.cboNoData.Font = null;
            this.cboNoData.Items.AddRange(new object[] {
            resources.GetString("cboNoData.Items"),
            resources.GetString("cboNoData.Items1"),
            resources.GetString("cboNoData.Items2")});
            this.cboNoData.Name = "cboNoData";
            this.cboNoData.Sorted = true;
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // btnClose
            // 
            this.btnClose.AccessibleDescription = null;
            this.btnClose.AccessibleName = null;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.BackgroundImage = null;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Font = null;
            this.btnClose.Name = "btnClose";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // AdvancedSetupForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.cboNoData);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupBox1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.Name = "AdvancedSetupForm";
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spnNoOfDays)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnNumCharacters)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Shared by OK and Cancel. Clicking a button sets the form's DialogResult to the button's
        /// value before Click is raised, so this test tells the two buttons apart.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                // cboDate is a drop-down list, so nothing is selected when the stored format is
                // not in the list; that format is then kept.
                if (cboDate.SelectedItem != null)
                    m_objCustomWINSSettings.DateFormat = cboDate.SelectedItem as string;
                m_objCustomWINSSettings.DefaultExtension = cboExtension.Text;
                // Rebuilt from zero so that an unchecked box clears its bit instead of keeping an
                // old one.
                m_objCustomWINSSettings.FormatFlags = 0;
                if (chkSiteName.Checked)
                    m_objCustomWINSSettings.FormatFlags |= CustomWINSSettings.FileFormatFlags.SiteName;
                if (chkSiteID.Checked)
                    m_objCustomWINSSettings.FormatFlags |= CustomWINSSettings.FileFormatFlags.SiteID;
                if (chkChannel.Checked)
                    m_objCustomWINSSettings.FormatFlags |= CustomWINSSettings.FileFormatFlags.Channel;
                if (chkDate.Checked)
                    m_objCustomWINSSettings.FormatFlags |= CustomWINSSettings.FileFormatFlags.Date;
                // Reverses the swap made in the constructor, so the space word is saved as a real
                // space.
                m_objCustomWINSSettings.FileNameSeparator = cbpSeparator.Text.Replace(resourceManager.GetString("sr[Space]"), " ");
                m_objCustomWINSSettings.NoDataValue = cboNoData.Text;
                if (spnNoOfDays.Enabled)
                    m_objCustomWINSSettings.NumberOfDays = (int)spnNoOfDays.Value;
                // The spinner keeps the value within 2 to 10, so the cast to int cannot lose data.
                m_objCustomWINSSettings.SiteIDLength = (int)spnNumCharacters.Value;
                m_objCustomWINSSettings.AlterChannel = chkAlterChannel.Checked;
            }
            this.Close();
        }

        /// <summary>
        /// Rejects keystrokes of characters that Windows forbids in file names; setting Handled
        /// drops the key. Control keys such as Backspace are not in the set and still work.
        /// </summary>
        private void ValidateFileNameKeyPress(object sender, KeyPressEventArgs e)
        {
            char[] invalidFileNameChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
            bool blnValid = true;
            foreach (char chrInvalid in invalidFileNameChars)
            {
                if (chrInvalid == e.KeyChar)
                {
                    blnValid = false;
                    break;
                }
            }
            e.Handled = !blnValid;
        }

        /// <summary>
        /// The length spinner matters only when the site ID is part of the name, so it is enabled
        /// together with that checkbox. The preview is then refreshed.
        /// </summary>
        private void chkSiteID_CheckedChanged(object sender, EventArgs e)
        {
            lblNoOfCharacters.Enabled = chkSiteID.Checked;
            spnNumCharacters.Enabled = chkSiteID.Checked;
            UpdateExampleFilename(sender, e);
        }

        /// <summary>
        /// Appends the chosen parts in a fixed order: site name, site ID, channel, date. A
        /// separator goes in only when text is already present, so none comes first. For example,
        /// SiteName and Channel with "_", site "North", channel "D1a" and ".txt" give
        /// "North_D1a.txt". If the first part is empty, the next part gets no separator either.
        /// </summary>
        public static string CreateFileName(DateTime FinishTime,
                                            LoggingFunction objLoggingFunction,
                                            CustomWINSSettings.FileFormatFlags FormatFlags,
                                            string strSiteID,
                                            string strSeparator,
                                            string strDateFormat,
                                            string strExtension,
                                            bool alterchannel)
        {
            StringBuilder strbld = new StringBuilder();

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.SiteName) == CustomWINSSettings.FileFormatFlags.SiteName)
                strbld.Append(string.Format("{0}{1}",
                                            strbld.Length > 0 ? strSeparator : "",
                                            objLoggingFunction.SiteName));

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.SiteID) == CustomWINSSettings.FileFormatFlags.SiteID)
                strbld.Append(string.Format("{0}{1}",
                                            strbld.Length > 0 ? strSeparator : "",
                                            strSiteID));

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.Channel) == CustomWINSSettings.FileFormatFlags.Channel)
            {
                string strChannel = objLoggingFunction.FullDescription;
                // Plain text replacement anywhere in the description, e.g. "D1a" becomes "1" and
                // "D1b" becomes "2".
                if (alterchannel)
                {
                    strChannel = strChannel.Replace("D1a", "1");
                    strChannel = strChannel.Replace("D1b", "2");
                }
                strbld.Append(string.Format("{0}{1}",
                                            strbld.Length > 0 ? strSeparator : "",
                                            strChannel));
            }

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.Date) == CustomWINSSettings.FileFormatFlags.Date)
            {
                // strDateFormat holds one of the localized labels, not a format string. A matching
                // label becomes six digits in that order; any other value is inserted as it
                // stands.
                string strDate = strDateFormat;
                if (strDate.Equals(resourceManager.GetString("srDDMMYY")))
                    strDate = FinishTime.ToString("ddMMyy");
                else if (strDate.Equals(resourceManager.GetString("srMMDDYY")))
                    strDate = FinishTime.ToString("MMddyy");
                else if (strDate.Equals(resourceManager.GetString("srYYMMDD")))
                    strDate = FinishTime.ToString("yyMMdd");

                strbld.Append(string.Format("{0}{1}",
                                            strbld.Length > 0 ? strSeparator : "",
                                            strDate));
            }
            
            // Appended with no separator, so the extension has to carry its own dot.
            strbld.Append(strExtension);

            return WINSFile.ValidFileName(strbld.ToString());
        }

        private void UpdateExampleFilename(object sender, EventArgs e)
        {
            // The space word is swapped back as OK saves it, so the example shows the separator
            // that is saved.
            string strSeparator = cbpSeparator.Text.Replace(resourceManager.GetString("sr[Space]"), " ");
            CustomWINSSettings.FileFormatFlags flags = 0;
            if (chkSiteName.Checked)
                flags |= CustomWINSSettings.FileFormatFlags.SiteName;
            if (chkSiteID.Checked)
                flags |= CustomWINSSettings.FileFormatFlags.SiteID;
            if (chkChannel.Checked)
                flags |= CustomWINSSettings.FileFormatFlags.Channel;
            if (chkDate.Checked)
                flags |= CustomWINSSettings.FileFormatFlags.Date;

            LoggingFunction func = new LoggingFunction();
            func.SiteName = resourceManager.GetString("srSiteName");
            func.Name = "D1a";

            // Sample ID padded with X up to the chosen length, e.g. 5 gives "IDXXX". The minimum
            // of 2 means it is always at least "ID".
            string strSiteID = "ID";
            while (strSiteID.Length < spnNumCharacters.Value)
                strSiteID += "X";

            // The caret is tracked only while the user types in the extension box, so resetting
            // Text does not move it there; -1 means it is left alone.
            int selstart = -1;
            if (cboExtension.Focused)
                selstart = cboExtension.SelectionStart;

            bool first = true;
            // Extra leading dots are removed one at a time, e.g. "..csv" becomes ".csv". Each Text
            // assignment raises TextChanged and runs this handler again, and that nested call
            // finishes the cleanup. When control returns here, the loop test already fails.
            while (cboExtension.Text.StartsWith(".."))
            {
                cboExtension.Text = cboExtension.Text.Remove(0, 1);
                if (first)
                {
                    selstart--;
                    first = false;
                }
            }

            // An empty box becomes "." and "csv" becomes ".csv".
            if (!cboExtension.Text.StartsWith("."))
            {
                cboExtension.Text = '.' + cboExtension.Text;
                // The dot goes in before the caret, which moves on by one.
                if (selstart >= 0)
                    selstart++;
            }

            // Assigning Text resets the caret, so the saved position is put back to keep typing
            // smooth.
            if (selstart >= 0)
                cboExtension.SelectionStart = selstart;

            // The current time stands in for the finish time, so the preview date shows today.
            lblFilename.Text = CreateFileName(DateTime.Now, func, flags, strSiteID, strSeparator,
                                              cboDate.Text, cboExtension.Text, chkAlterChannel.Checked);
        }
    }
}
