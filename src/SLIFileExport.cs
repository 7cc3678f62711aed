/*
 * Exports logged data to SLI text files, one file per logged-data object, and lets the user edit
 * the site IDs those files need. The host calls the interface ExportObject with an object tree. It
 * first walks the tree with CheckConfig, under the en-GB culture, to confirm that every site has a
 * site ID. Only if no object fails does a second walk with ExportObject write files. The private
 * ExportObject overload also serves the host's export path that passes raw logging functions;
 * there the site ID comes from the OnGetSiteID event instead of the database.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Threading;
using System.Globalization;

using PrimeWorks;
using PrimeWorks.PlugIn;
using PrimeWorks.CommonLib;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using Valmebex.SLI;

namespace Valmebex.WINSFormat
{
	/// <summary>
	/// Exports logged data into SLI files.
	/// </summary>
	public class SLIFileExport : IPlugBI, IPlugInFileFormat
	{
		public SLIFileExport()
		{
			(this as IPlugInFileFormat).TextEncoding = Encoding.Default;
		}

		public static int m_iSiteIDLength = 5;
		/// <summary>
		/// Raised only when an export runs without a database, so a subscriber can supply the site
		/// ID for a logging function by reference.
		/// </summary>
		public event GetSiteID OnGetSiteID;

		/// <summary>
		/// Shared localized string lookup for the menu text, the display name and the error
		/// messages.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Valmebex.WINSFormat.Language",System.Reflection.Assembly.GetExecutingAssembly());

		#region IPlugBI Members

		/// <summary>
		/// Read on every export and passed to each WINSFile, so a change takes effect on the next
		/// file written.
		/// </summary>
		Encoding IPlugInFileFormat.TextEncoding { set; get; }
		string IPlugBI.PlugID
		{
			get 
			{ 
				return "SLIFileExport";
			}
		}
		
		string IPlugBI.Name
		{
			get 
			{ 
				return "Standard Logger Interface (SLI) File Export";
			}
		}
		
		string IPlugBI.Version
		{
			get 
			{
				return "1.0.0.0";
			}
		}
		
		/// <summary>
		/// Set by the host. CreateForm, CheckConfig, ShowEditSiteIDs and the menu handler all
		/// dereference it, so it must be assigned before any of them runs.
		/// </summary>
		IHostBI m_objHost;		
		IHostBI IPlugBI.Host
		{
			get 
			{ 
				return m_objHost;
			}
			set
			{
				m_objHost = value;
			}
		}
		
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
			return false;
		}

		bool IPlugBI.Support(string strAction)
		{
			// No actions supported
			return false;
		}

		void IPlugBI.Init()
		{
			// Do any initialisation
		}

		void IPlugBI.Term()
		{
			// Close all windows and do any house keeping
		}

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm objIPlugInForm = null;

			// Only EditSiteIDs builds a form, rooted at the database's root object with objData as
			// the preselected object; any other ID returns null.
			switch ((FormID)iPlugInFormID)
			{
				case FormID.EditSiteIDs:
                    DataBase objDatabase = m_objHost.GetAppInfo().Database as DataBase;
                    objIPlugInForm = new EditSiteIDForm(this, objDatabase, new PWObject[] { objDatabase.RootPWObject }, objData as PWObject);
					break;
			}

			return objIPlugInForm;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get {return null;}
		}
		
		PWToolBar[] IPlugBI.ToolBars
		{
			get {return null;}
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get 
			{ 
				// Each read of this property builds a new menu item and attaches a new click
				// handler.
				PWMenuItem objPWMenuItem1 =  new PWMenuItem(resourceManager.GetString("srEditSiteIDs"), resourceManager.GetString("srImportExport"), this);
				PWMenuItem[] objPWMenuItems = new PWMenuItem[] { objPWMenuItem1 };
				objPWMenuItem1.Click += new EventHandler(mnuEditSiteIDs_Click);
				return objPWMenuItems;
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}
		
		PWTabPage[] IPlugBI.PropertyPages
		{
			get { return null; }
		}

		#endregion

		#region IPlugInFileFormat Members

		string IPlugInFileFormat.FormatID
		{
			get { return "SLI"; }
		}

		string IPlugInFileFormat.DisplayName
		{
			get { return resourceManager.GetString("srSLIFileFormat"); }
		}

		string[] IPlugInFileFormat.FileExtensions
		{
			get { return null; }
		}

		string IPlugInFileFormat.FileTypeDescription
		{
			get { return ""; }
		}

		ObjectType IPlugInFileFormat.SupportedObjectTypes
		{
			get 
			{ 
				return ObjectType.LoggedData;
			}
		}
        
		void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
		{
		}

		void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
		{
		}

		/// <summary>
		/// Export file names are combined with this folder in the private ExportObject.
		/// </summary>
		string m_strOutputPath = "C:\\PrimeWorks\\Export";
		
		string IPlugInFileFormat.OutputPath
		{
			get 
			{
				return m_strOutputPath;
			}
			set 
			{ 
				m_strOutputPath = value;
			}
		}

		bool IPlugInFileFormat.ImportSupport
		{
			get { return false; }
		}

		LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename)
		{
			return null;
		}

		bool IPlugInFileFormat.ExportSupport
		{
			get { return true; }
		}

		bool IPlugInFileFormat.EnableAdvancedExportOptions
		{
			get { return false; }
		}

        bool IPlugInFileFormat.EnableMinuteOfDayExportOption
        {
            get { return true; }
        }

        bool IPlugInFileFormat.EnableSelectedLocationExportOption
        {
            get { return true; }
        }

		bool IPlugInFileFormat.EnableFrequencyExportOption
		{
			get { return true; }
		}

		bool IPlugInFileFormat.CanExportAll
		{
			get 
			{
				return false;
			}
		}

		void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
        {
        }

		bool IPlugInFileFormat.CanExport(PWObject a_PWObject)
		{
			return true;
		}

		FileAction m_enFileAction;

		FileAction IPlugInFileFormat.FileActionProperty
		{
			get
			{
				return m_enFileAction;
			}
			set
			{
				m_enFileAction = value;
			}
		}

		DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
		{
			// No options for this file format - return OK
			return DialogResult.OK;
		}

        /// <summary>
        /// Returns the number of files written. The result is 0 when any site under objPWObject
        /// lacks a site ID, because the export pass is then skipped.
        /// </summary>
        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            int iNumberExported = 0;

            // Set to English culture so that a decimal "." is always written
            CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // WriteFile formats numbers with the thread culture, so en-GB forces a "." decimal
                // separator; the finally block restores the caller's culture even if an export
                // throws.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                ExportInfo objExportInfo = new ExportInfo();
                // The database and the selected time window travel in one ExportInfo shared by
                // both tree walks. The export pass adds to its success counter.
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;
                objExportInfo.SuccessfulExportCount = 0;
                // CheckConfig returns a non-null object for any site with no site ID. A non-null
                // result here therefore means at least one site is unconfigured.
                PWObject objInvalidObject = objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(CheckConfig), objExportInfo);
                if (objInvalidObject == null)
                {
                    objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportInfo);
                    iNumberExported += objExportInfo.SuccessfulExportCount;
                }
            } 
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            }            

            return iNumberExported;
		}

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        {
            // not supported
        }
        
        class ExportInfo {
            public int SuccessfulExportCount = 0;
            public DateTime StartTime = new DateTime();
            public DateTime FinishTime = new DateTime();
            public DataBase Database = null;
        }
        /// <summary>
        /// Prefers the new data when it is present, otherwise falls back to the existing data. No
        /// PWObject is passed, so the site ID comes from OnGetSiteID rather than the database.
        /// </summary>
        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data)
        {
            LoggingFunction objLatestInfo = lfnewdata == null ? lfexistingdata : lfnewdata;
            ExportObject(objLatestInfo, data, null);
        }
		private void ExportObject(LoggingFunction objLoggingFunction, object data, PWObject a_objPWObject)
		{
            // When data is not an ExportInfo, a fresh one is built from the logging function's own
            // start and finish. Its Database stays null, which selects the event path below.
            ExportInfo objExportInfo = data as ExportInfo;
            if (objExportInfo == null)
            {
                objExportInfo = new ExportInfo();
                objExportInfo.StartTime = objLoggingFunction.DataStart;
                objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            }

            SLILoggerConfig objLoggerConfig = null;
            string strSiteID = "";
            // The database path needs a PWObject to find the site, which only the tree walk
            // supplies. Without a database, the site ID stays empty unless an OnGetSiteID handler
            // sets it.
            if (objExportInfo.Database != null)
            {
                PWObject objSite = DataBase.GetAssociatedSite(a_objPWObject);
                objLoggerConfig = objExportInfo.Database.GetConfigData(objSite, typeof(SLILoggerConfig)) as SLILoggerConfig;
                strSiteID = objLoggerConfig.SiteID;
            }
            else if (OnGetSiteID != null)
                OnGetSiteID(ref strSiteID, objLoggingFunction);

            WINSFile objWINSFile = new WINSFile((this as IPlugInFileFormat).TextEncoding);
            // The file content is limited to readings between StartTime and FinishTime.
            objWINSFile.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime);
            objWINSFile.SiteID = strSiteID;
            objWINSFile.Title = "Standard Logger Interface Data File";
            objWINSFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo | WINSFileDataFlags.SiteNo;
            // The name is the site ID followed by the two-digit day, month and year of the first
            // reading. For example, site "ABCDE" with readings from 5 March 2021 gives
            // "ABCDE050321".
            string strFullFileName = string.Format("{0}{1}{2}{3}", objWINSFile.SiteID, objWINSFile.ReadingsStart.Day.ToString("00"), objWINSFile.ReadingsStart.Month.ToString("00"), (objWINSFile.ReadingsStart.Year - 2000).ToString("00"));
            strFullFileName = System.IO.Path.Combine((this as IPlugInFileFormat).OutputPath, strFullFileName);
            // A dot is inserted before the last three characters, so the example becomes
            // "ABCDE050.321" inside the output folder.
            strFullFileName = strFullFileName.Insert(strFullFileName.Length - 3, ".");
            // Values are written with two decimal places. Only a true result from WriteFile counts
            // toward the number returned to the host.
            if (objWINSFile.WriteFile(strFullFileName, "#0.00;-0.00", false,true))
                ++ objExportInfo.SuccessfulExportCount;
		}
#region autoexport
        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject)
		{
			// do nothing
		}

		/// <summary>
		/// Returns the object itself when its site has no site ID, otherwise null. Objects with no
		/// associated site always pass.
		/// </summary>
		private PWObject CheckConfig(PWObject a_objPWObject, object a_objExportInfo)
		{
            // Locking on the instance serialises concurrent checks, so the prompt and the form are
            // raised for one object at a time.
            lock (this)
            {
                PWObject objReturn = null;
                PWObject objSite = DataBase.GetAssociatedSite(a_objPWObject);
                if (objSite != null)
                {
                    ExportInfo sliexportinfo = (ExportInfo)a_objExportInfo;
                    // Check if ConfigData has been set
                    string strSiteID = "";

                    // When no SLI configuration exists yet, a new one is built for the site only
                    // so that its SiteName can be shown in the error title; the site ID stays
                    // empty.
                    SLILoggerConfig objLoggerConfig = sliexportinfo.Database.GetConfigData(objSite, typeof(SLILoggerConfig)) as SLILoggerConfig;
                    if (objLoggerConfig == null)
                        objLoggerConfig = new SLILoggerConfig(objSite);
                    else
                        strSiteID = objLoggerConfig.SiteID;

                    if (strSiteID.Length == 0)
                    {
                        // ConfigData incomplete, open the edit site IDs form to finish off.
                        IPlugInForm objEditSiteIDsForm = m_objHost.GetPlugInForm(this, Convert.ToInt16(FormID.EditSiteIDs));
                        // The form is opened only if the host has no EditSiteIDs form already
                        // open. The message box is modeless, so the form opens without waiting for
                        // it to be closed.
                        if (objEditSiteIDsForm == null)
                        {
                            //show error message so user knows what is going on
                            ModelessMessageBox.Show(resourceManager.GetString("srSiteIDMissing"), resourceManager.GetString("srError") + " - " + objLoggerConfig.SiteName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Control.Invoke runs ShowEditSiteIDs on the main form's UI thread,
                            // because the check may be running on another thread.
                            m_objHost.MainForm.Invoke(new ShowEditSiteIDsDelegate(ShowEditSiteIDs), a_objPWObject);
                        }
                        // The object is reported as invalid whether or not the form was opened, so
                        // the export is abandoned until IDs are entered.
                        objReturn = a_objPWObject;
                    }
                }
                return objReturn;
            }
		}

        /// <summary>
        /// Public so it can be the target of the delegate invoked on the UI thread; it opens the
        /// form with the failing object preselected.
        /// </summary>
        public void ShowEditSiteIDs(PWObject a_objPWObject)
        {
            m_objHost.CreatePlugInForm(this, Convert.ToInt16(FormID.EditSiteIDs), a_objPWObject, PlugInFormFlags.None);
        }

        /// <summary>
        /// Tree-walk callback: it always returns null so the walk is never reported as failed, and
        /// it writes files only for logged-data objects that have data.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            PWObject objReturn = null;
            if (a_objPWObject.DataObjectType == ObjectType.LoggedData)
            {
                ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;

                LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);
                if (objLoggingFunction != null)
                    ExportObject(objLoggingFunction, objExportInfo, a_objPWObject);
            }
            return objReturn;
        }
#endregion
#region Menu handlers

        void mnuEditSiteIDs_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The form is opened with no preselected object.
                if (sender != null)
                {
                    m_objHost.CreatePlugInForm(this, Convert.ToInt16(FormID.EditSiteIDs), null, PlugInFormFlags.None);
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the form is rethrown wrapped, with a localized
                // message.
                throw new Exception(resourceManager.GetString("srErrorInitialisingDialog"), ex);
            }
        }

#endregion

		/// <summary>
		/// The numeric values are passed to the host as form IDs and come back in CreateForm.
		/// </summary>
		private enum FormID
		{
			EditSiteIDs				= 0,
		}

		/// <summary>
		/// Delegate that can be called from other thread
		/// </summary>
		/// <param name="a_objPWObject"></param>
		private delegate void ShowEditSiteIDsDelegate(PWObject a_objPWObject);
	}
}
#endregion
