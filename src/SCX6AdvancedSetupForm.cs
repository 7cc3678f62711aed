/*
 * Edits the SCX6 export's flow units. It fills a drop-down with five units, selects the one in the
 * settings, and on OK writes the chosen unit back into the settings object it was given. The title
 * is the format's display name.
 */
using System;
using System.Windows.Forms;

using PrimeWorks.PlugIn;
using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{
    /// <summary>
    /// SCX6 export options: the flow units that flow channels are written in.
    /// </summary>
    public class SCX6AdvancedSetupForm : System.Windows.Forms.Form
    {
        private static System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Valmebex.WINSFormat.Language",
                                                 System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// The flow units that SCX6 files may be written in, in list order.
        /// </summary>
        private static readonly DataUnitsEnum[] m_eFlowUnits = new DataUnitsEnum[] {
            DataUnitsEnum.CubicMetres, DataUnitsEnum.Lps, DataUnitsEnum.Lph, DataUnitsEnum.M3h, DataUnitsEnum.M3day };

        private SCX6Settings m_objSCX6Settings;
        private Label lblFlowUnits;
        private ComboBox cboFlowUnits;
        private Button btnClose;
        private Button btnCancel;
        private System.ComponentModel.Container components;

        public SCX6AdvancedSetupForm(IPlugInFileFormat objPlugInFileFormat, ref SCX6Settings objSCX6Settings)
        {
            m_objSCX6Settings = objSCX6Settings;

            InitializeComponent();

            this.Text = objPlugInFileFormat.DisplayName;
            foreach (DataUnitsEnum eUnits in m_eFlowUnits)
                cboFlowUnits.Items.Add(new DataUnitsType(eUnits));
            // If the settings' unit is not one of the five, IndexOf gives -1 and nothing is
            // selected.
            cboFlowUnits.SelectedIndex = Array.IndexOf(m_eFlowUnits, m_objSCX6Settings.FlowUnits);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows
        private void InitializeComponent()
        {
            this.lblFlowUnits = new System.Windows.Forms.Label();
            this.cboFlowUnits = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFlowUnits
            // 
            this.lblFlowUnits.Location = new System.Drawing.Point(12, 15);
            this.lblFlowUnits.Name = "lblFlowUnits";
            this.lblFlowUnits.Size = new System.Drawing.Size(80, 20);
            this.lblFlowUnits.TabIndex = 0;
            this.lblFlowUnits.Text = resourceManager.GetString("srFlowUnits");
            // 
            // cboFlowUnits
            // 
            this.cboFlowUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFlowUnits.Location = new System.Drawing.Point(100, 12);
            this.cboFlowUnits.Name = "cboFlowUnits";
            this.cboFlowUnits.Size = new System.Drawing.Size(160, 21);
            this.cboFlowUnits.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(104, 50);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = resourceManager.GetString("srOK");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(185, 50);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = resourceManager.GetString("srCancel");
            this.btnCancel.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // SCX6AdvancedSetupForm
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(272, 87);
            this.Controls.Add(this.lblFlowUnits);
            this.Controls.Add(this.cboFlowUnits);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SCX6AdvancedSetupForm";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Both buttons share this handler; the settings are written only for OK.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            // The list index maps back through m_eFlowUnits because the items were added in that
            // same order. Cancel, or no selection at index -1, leaves FlowUnits unchanged.
            if (this.DialogResult == DialogResult.OK && cboFlowUnits.SelectedIndex >= 0)
                m_objSCX6Settings.FlowUnits = m_eFlowUnits[cboFlowUnits.SelectedIndex];
            this.Close();
        }
    }
}
