using System;
using System.Collections;
using System.Windows.Forms;

using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.SLI;

namespace Valmebex.WINSFormat.Example
{
    /// <summary>
    /// The host's part, as a plug-in sees it: the database, saving logged data, the plug-ins'
    /// forms and a main form of its own.
    /// </summary>
    public class Host : IHostBI
    {
        public readonly DataBase Database;

        /// <summary>
        /// Shows a plug-in's form until it closes; a test may put its own in.
        /// </summary>
        public Func<Form, DialogResult> ShowForm;

        private Form m_objMainForm = new Form();
        private Hashtable m_objOpenForms = new Hashtable();

        public Host(DataBase objDatabase)
        {
            Database = objDatabase;
            // the handle lets plug-ins Invoke on the main form
            IntPtr objHandle = m_objMainForm.Handle;
            ShowForm = delegate(Form objForm) { return objForm.ShowDialog(m_objMainForm); };
        }

        /// <summary>
        /// Looks a logging function's site ID up in the site's SLILoggerConfig, for a plug-in's
        /// OnGetSiteID.
        /// </summary>
        public void GetSiteID(ref string strSiteID, LoggingFunction objLoggingFunction)
        {
            PWObject objSite = Database.FindObject(objLoggingFunction.SiteName, ObjectType.Site, null, false);
            SLILoggerConfig objConfig = Database.GetConfigData(objSite, typeof(SLILoggerConfig)) as SLILoggerConfig;
            if (objConfig != null)
                strSiteID = objConfig.SiteID;
        }

        #region IHostBI Members

        AppInfo IHostBI.GetAppInfo()
        {
            AppInfo objAppInfo = new AppInfo();
            objAppInfo.Database = Database;
            return objAppInfo;
        }

        bool IHostBI.Execute(PlugCmd objPlugCommand)
        {
            if (objPlugCommand.Cmd != "saveloggeddata")
                return false;
            Database.SaveLoggedData((LoggingFunction)objPlugCommand.ArgIn);
            return true;
        }

        IPlugInForm IHostBI.GetPlugInForm(IPlugBI objPlugIn, int iPlugInFormID)
        {
            return m_objOpenForms[objPlugIn.PlugID + iPlugInFormID] as IPlugInForm;
        }

        IPlugInForm IHostBI.CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags eFlags)
        {
            IPlugInForm objForm = objPlugIn.CreateForm(iPlugInFormID, objData);
            m_objOpenForms[objPlugIn.PlugID + iPlugInFormID] = objForm;
            try
            {
                ShowForm((Form)objForm);
            }
            finally
            {
                m_objOpenForms.Remove(objPlugIn.PlugID + iPlugInFormID);
            }
            return objForm;
        }

        Form IHostBI.MainForm
        {
            get { return m_objMainForm; }
        }

        #endregion
    }

    /// <summary>
    /// The host's export plug-in, which hands the file formats the host.
    /// </summary>
    public class ExportPlugIn : IPlugBI
    {
        private IHostBI m_objHost;

        public ExportPlugIn(IHostBI objHost)
        {
            m_objHost = objHost;
        }

        #region IPlugBI Members

        string IPlugBI.PlugID { get { return "Export"; } }
        string IPlugBI.Name { get { return "Export"; } }
        string IPlugBI.Version { get { return "1.0.0.0"; } }
        IHostBI IPlugBI.Host { get { return m_objHost; } set { m_objHost = value; } }
        bool IPlugBI.Exec(PlugCmd objPlugCommand) { return false; }
        bool IPlugBI.Support(string strAction) { return false; }
        void IPlugBI.Init() { }
        void IPlugBI.Term() { }
        IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData) { return null; }
        void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
        PWStatusBarPanel[] IPlugBI.StatusBarPanels { get { return null; } }
        PWToolBar[] IPlugBI.ToolBars { get { return null; } }
        PWMenuItem[] IPlugBI.MenuItems { get { return null; } }
        PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject) { return null; }
        PWTabPage[] IPlugBI.PropertyPages { get { return null; } }

        #endregion
    }
}
