/*
 * Edits the SLI site ID of every site under the given roots. Each site found by recursion becomes
 * an SLISiteInfo row holding its current ID, or "" when the site has no SLILoggerConfig. The rows
 * are listed in a two-column list that sorts on a header click, and each item's Tag points back to
 * its row. Text typed for the selected row goes straight into that row and its ID cell. The
 * database is touched only when OK is pressed, and then only for rows whose ID has changed.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using PrimeWorks.PlugIn;
using PrimeWorks.DataBaseLibrary;
using Valmebex.SLI;

namespace Valmebex.WINSFormat
{
    /// <summary>
    /// Lists the sites under the given roots with their SLI site IDs, and saves the IDs edited.
    /// </summary>
    public class EditSiteIDForm : System.Windows.Forms.Form, IPlugInForm
    {
        private static System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Valmebex.WINSFormat.Language",
                                                 System.Reflection.Assembly.GetExecutingAssembly());

        private DataBase m_objDatabase;
        /// <summary>
        /// SLISiteInfo rows, in the order listed.
        /// </summary>
        private ArrayList m_arSites = new ArrayList();
        /// <summary>
        /// The list starts sorted by site name, ascending.
        /// </summary>
        private ClassSorter.SortByColumn m_eSortByColumn = ClassSorter.SortByColumn.SiteName;
        private SortOrder m_eSortOrder = SortOrder.Ascending;
        private ListView lvwSites;
        private ColumnHeader colSiteName;
        private ColumnHeader colSiteID;
        private Label lblSiteID;
        private TextBox txtSiteID;
        private Button btnClose;
        private Button btnCancel;
        private System.ComponentModel.Container components;

        public EditSiteIDForm(IPlugBI objPlugIn, DataBase objDatabase, PWObject[] objRoots, PWObject objSelected)
        {
            m_objDatabase = objDatabase;

            InitializeComponent();

            foreach (PWObject objRoot in objRoots)
                objRoot.RecurseObjects(new PWObject.RecurseObjectsHandler(AddSite), null);
            // Rows from every root are gathered before the list is filled, and the site that goes
            // with objSelected starts out selected.
            FillList(DataBase.GetAssociatedSite(objSelected));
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
            this.lvwSites = new System.Windows.Forms.ListView();
            this.colSiteName = new System.Windows.Forms.ColumnHeader();
            this.colSiteID = new System.Windows.Forms.ColumnHeader();
            this.lblSiteID = new System.Windows.Forms.Label();
            this.txtSiteID = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvwSites
            // 
            this.lvwSites.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colSiteName, this.colSiteID });
            this.lvwSites.FullRowSelect = true;
            this.lvwSites.HideSelection = false;
            this.lvwSites.Location = new System.Drawing.Point(12, 12);
            this.lvwSites.MultiSelect = false;
            this.lvwSites.Name = "lvwSites";
            this.lvwSites.Size = new System.Drawing.Size(360, 200);
            this.lvwSites.TabIndex = 0;
            this.lvwSites.View = System.Windows.Forms.View.Details;
            this.lvwSites.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwSites_ColumnClick);
            this.lvwSites.SelectedIndexChanged += new System.EventHandler(this.lvwSites_SelectedIndexChanged);
            // 
            // colSiteName
            // 
            this.colSiteName.Text = resourceManager.GetString("srSiteName");
            this.colSiteName.Width = 240;
            // 
            // colSiteID
            // 
            this.colSiteID.Text = resourceManager.GetString("srSiteID");
            this.colSiteID.Width = 100;
            // 
            // lblSiteID
            // 
            this.lblSiteID.Location = new System.Drawing.Point(12, 225);
            this.lblSiteID.Name = "lblSiteID";
            this.lblSiteID.Size = new System.Drawing.Size(60, 20);
            this.lblSiteID.TabIndex = 1;
            this.lblSiteID.Text = resourceManager.GetString("srSiteID");
            // 
            // txtSiteID
            // 
            this.txtSiteID.Enabled = false;
            this.txtSiteID.Location = new System.Drawing.Point(80, 222);
            this.txtSiteID.MaxLength = SLIFileExport.m_iSiteIDLength;
            this.txtSiteID.Name = "txtSiteID";
            this.txtSiteID.Size = new System.Drawing.Size(120, 20);
            this.txtSiteID.TabIndex = 2;
            this.txtSiteID.TextChanged += new System.EventHandler(this.txtSiteID_TextChanged);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(216, 255);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = resourceManager.GetString("srOK");
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(297, 255);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = resourceManager.GetString("srCancel");
            this.btnCancel.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // EditSiteIDForm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 292);
            this.Controls.Add(this.lvwSites);
            this.Controls.Add(this.lblSiteID);
            this.Controls.Add(this.txtSiteID);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EditSiteIDForm";
            this.ShowInTaskbar = false;
            this.Text = resourceManager.GetString("srEditSiteIDs");
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Recursion callback: adds a row for each site with the site ID of its SLILoggerConfig.
        /// </summary>
        private PWObject AddSite(PWObject a_objPWObject, object a_objData)
        {
            if (a_objPWObject.DataObjectType == ObjectType.Site)
            {
                SLILoggerConfig objConfig = m_objDatabase.GetConfigData(a_objPWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;
                m_arSites.Add(new SLISiteInfo(a_objPWObject, objConfig == null ? "" : objConfig.SiteID));
            }
            return null;
        }

        /// <summary>
        /// Sorts the rows by the chosen column and lists them, with objSite's row selected.
        /// </summary>
        private void FillList(PWObject objSite)
        {
            // The list is rebuilt from m_arSites on each sort, so the rows, not the list items,
            // hold the edited IDs.
            m_arSites.Sort(new ClassSorter(m_eSortByColumn, m_eSortOrder));
            lvwSites.Items.Clear();
            foreach (SLISiteInfo objSiteInfo in m_arSites)
            {
                ListViewItem objItem = lvwSites.Items.Add(objSiteInfo.SiteName);
                objItem.SubItems.Add(objSiteInfo.SiteID);
                objItem.Tag = objSiteInfo;
                // Reselecting by PWObject keeps the same site selected after a re-sort.
                objItem.Selected = (objSiteInfo.PWObject == objSite);
            }
        }

        private SLISiteInfo SelectedSite
        {
            get { return lvwSites.SelectedItems.Count > 0 ? (SLISiteInfo)lvwSites.SelectedItems[0].Tag : null; }
        }

        /// <summary>
        /// A click on a column header sorts by it; a second click on the same one reverses it.
        /// </summary>
        private void lvwSites_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // This relies on the column index matching the SortByColumn value.
            ClassSorter.SortByColumn eColumn = (ClassSorter.SortByColumn)e.Column;
            // Clicking the sorted column while it is ascending makes it descending; any other
            // click sorts ascending. For example, Name ascending, then Name gives descending, then
            // Name again gives ascending, and ID after that gives ID ascending.
            m_eSortOrder = (eColumn == m_eSortByColumn && m_eSortOrder == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
            m_eSortByColumn = eColumn;
            FillList(SelectedSite == null ? null : SelectedSite.PWObject);
        }

        private void lvwSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Setting Text here raises TextChanged, which writes the same ID back into the row.
            txtSiteID.Enabled = (SelectedSite != null);
            txtSiteID.Text = (SelectedSite == null) ? "" : SelectedSite.SiteID;
        }

        private void txtSiteID_TextChanged(object sender, EventArgs e)
        {
            if (SelectedSite != null)
            {
                SelectedSite.SiteID = txtSiteID.Text;
                // SubItems[1] is the Site ID column.
                lvwSites.SelectedItems[0].SubItems[1].Text = txtSiteID.Text;
            }
        }

        /// <summary>
        /// Both buttons share this handler; on OK each changed ID is saved into its site's
        /// SLILoggerConfig, made where missing.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            // A button's DialogResult is already set on the form when Click runs, so Cancel, or
            // Escape through CancelButton, skips saving.
            if (this.DialogResult == DialogResult.OK)
            {
                foreach (SLISiteInfo objSiteInfo in m_arSites)
                {
                    if (!objSiteInfo.HasSiteIDChanged)
                        continue;
                    SLILoggerConfig objConfig = m_objDatabase.GetConfigData(objSiteInfo.PWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;
                    // A site with no SLILoggerConfig gets a new one here, so that its ID can be
                    // stored.
                    if (objConfig == null)
                        objConfig = new SLILoggerConfig(objSiteInfo.PWObject);
                    objConfig.SiteID = objSiteInfo.SiteID;
                    m_objDatabase.SaveConfigData(objSiteInfo.PWObject, objConfig);
                }
            }
            this.Close();
        }
    }
}
