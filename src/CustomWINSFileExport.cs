/*
 * Plugs a WINS file writer into the host's file-format plug-in interface. It reports its identity
 * and capabilities, keeps export settings and an output folder, and offers export only, since
 * import returns null. Export starts at ExportObject(PWObject, IPlugBI), which switches the thread
 * culture to en-GB, loads saved settings from the config file's "Export" element and walks the
 * object tree with ExportLoggedData. Each event logging function found is read from the database
 * and handed to the private ExportObject, which resolves a site ID and, for Process readings only,
 * writes a WINSFile under OutputPath. One ExportInfo carries the database, time window and success
 * count through the whole walk.
 */
using System;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using PrimeWorks.CommonData;
using PrimeWorks.PlugIn;
using PrimeWorks.DataBaseLibrary;
using Valmebex.Utilities;
using Valmebex.SLI;
using System.Globalization;
using System.Threading;

namespace Valmebex.WINSFormat
{
	public class CustomWINSFileExport : IPlugInFileFormat
	{
        #region Private Variables
        /// <summary>
        /// This is passed by ref to AdvancedSetupForm, so the dialog may replace the instance
        /// itself and not just its fields. ExportObject also reloads its values from the config
        /// file on each export.
        /// </summary>
        private CustomWINSSettings m_objCustomWINSSettings = new CustomWINSSettings();
        private FileAction m_enFileAction;
        /// <summary>
        /// This is the default folder combined with each generated file name until the host sets
        /// OutputPath.
        /// </summary>
        private string m_strOutputPath = @"C:\PrimeWorks\Export";
		/// <summary>
		/// The private ExportObject raises this only when ExportInfo has no database, so the host
		/// handler can fill the site ID by ref.
		/// </summary>
		public event GetSiteID OnGetSiteID;
        /// <summary>
        /// Holds the localized strings, such as the display name and the file title, from the
        /// assembly's embedded "Valmebex.WINSFormat.Language" resources.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());
		
		#endregion

		#region CustomWINSFileExport Public methods

		/// <summary>
		/// TextEncoding is an explicit auto-property, so it is set through the interface. Every
		/// WINSFile created later is built with this encoding.
		/// </summary>
		public CustomWINSFileExport()
		{
            ((IPlugInFileFormat)this).TextEncoding = System.Text.Encoding.Default;
        }

        #endregion

        #region CustomWINSFileExport Public Properties

        public CustomWINSSettings CustomWINSSettings
        {
            get
            {
                return m_objCustomWINSSettings;
            }
            set
            {
                m_objCustomWINSSettings = value;
            }
        }

        #endregion

        #region IPlugInFileFormat Members

        Encoding IPlugInFileFormat.TextEncoding
        {
            get;
            set;
        }

        string IPlugInFileFormat.FormatID
        {
            get { return "CustomWINS"; } 
        }

        string IPlugInFileFormat.DisplayName
        {
            get { return CustomWINSFileExport.resourceManager.GetString("srCustomWINSFileFormat"); }
        }

        string[] IPlugInFileFormat.FileExtensions
        {
            get 
            {
                // These are the extensions offered to the host. The extension actually written
                // comes from the DefaultExtension setting, not from this list.
                return new string[] { ".prn", ".wins", ".csv" }; 
            }
        }

        string IPlugInFileFormat.FileTypeDescription
        {
            get { return ""; }
        }

        ObjectType IPlugInFileFormat.SupportedObjectTypes
        {
            // Only event logging functions are claimed, and ExportLoggedData likewise skips other
            // object types during the walk.
            get { return ObjectType.EventLoggingFunction; }
        }

        void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
        {
            // Only attributes present in the element overwrite current values; missing ones keep
            // what was there.
            m_objCustomWINSSettings.LoadSettings(objXmlElement);
        }

        void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
        {
            m_objCustomWINSSettings.SaveSettings(objXmlNode);
        }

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
            get
            {
                return false;
            }
        }

        PrimeWorks.CommonData.LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename)
        {
            return null;
        }

        bool IPlugInFileFormat.ExportSupport
        {
            get
            {
                return true;
            }
        }

        bool IPlugInFileFormat.EnableAdvancedExportOptions
        {
            get
            {
                return true;
            }
        }

        bool IPlugInFileFormat.EnableMinuteOfDayExportOption
        {
            get
            {
                return true;
            }
        }

        bool IPlugInFileFormat.EnableSelectedLocationExportOption
        {
            get
            {
                return true;
            }
        }

        bool IPlugInFileFormat.EnableFrequencyExportOption
        {
            get
            {
                return true;
            }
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
            using (AdvancedSetupForm objSetupForm = new AdvancedSetupForm(this, ref m_objCustomWINSSettings, bAutoExport))
            {
                return objSetupForm.ShowDialog(objOwner);
            }
        }

        /// <summary>
        /// The result is the number of files that WriteFile reported as written during this one
        /// walk, gathered in ExportInfo.SuccessfulExportCount.
        /// </summary>
        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            int iExported = 0;


            // Save the Current Culture in Case we have changed it
            CultureInfo objOldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            try
            {
                // A fixed en-GB culture makes the date and number text produced during writing and
                // naming independent of the user's locale. The finally block restores the previous
                // culture, even when an exception escapes.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                ConfigFile objConfigFile = new ConfigFile();
                XmlElement objXmlElement = objConfigFile.GetXMLElement("Export");
                if (objXmlElement == null)
                    objXmlElement = objConfigFile.CreateElement("Export");

                // Settings live in a child element named after FormatID ("CustomWINS"), and only
                // the first match is read. If none exists, the in-memory settings stay unchanged.
                XmlNodeList objNodeList = objXmlElement.GetElementsByTagName(((IPlugInFileFormat)this).FormatID);

                if (objNodeList.Count > 0)
                    ((IPlugInFileFormat)this).GetSettings(objNodeList[0] as XmlElement);

                ExportInfo objExportInfo = new ExportInfo();
                // ExportLoggedData reads logged data through this database. The as cast gives null
                // when the host's database is another type.
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;

                // This window is only a starting value: the private ExportObject replaces both
                // ends for each logging function, using its DataFinish and NumberOfDays.
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;

                objExportInfo.SuccessfulExportCount = 0;

                // ExportLoggedData is handed to RecurseObjects with objExportInfo as its state, so
                // every file written in the walk adds to the same count.
                objPWObject.RecurseObjects(ExportLoggedData, objExportInfo);

                iExported += objExportInfo.SuccessfulExportCount;
            }
            finally
            {
                // Needs to go into a finally block
                System.Threading.Thread.CurrentThread.CurrentCulture = objOldCulture;
            }
            return iExported;
        }

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        {
        }

        /// <summary>
        /// Existing data is preferred over new data. When data is not an ExportInfo, a fresh one
        /// without a database is used, so the site ID comes from OnGetSiteID and no PWObject is
        /// passed.
        /// </summary>
        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata,LoggingFunction lfnewdata, object data)
        {
            LoggingFunction objLoggingFunction = lfexistingdata == null ? lfnewdata : lfexistingdata;
            ExportObject(objLoggingFunction, data, null);
        }


        private void ExportObject(LoggingFunction objLoggingFunction, object a_objExportInfo, PWObject a_objPWObject)
        {
            ExportInfo objExportInfo = a_objExportInfo as ExportInfo;
            
            if(objExportInfo == null)
                objExportInfo = new ExportInfo();

            objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            // Start is derived from finish, whatever window the caller chose. With DataFinish at
            // noon on the 20th and NumberOfDays 14, StartTime becomes noon on the 6th.
            objExportInfo.StartTime = CheckAutoExportDates(objLoggingFunction.DataFinish);
            SLILoggerConfig objConfigData = null;
            string strSiteID = "";
            // With a database, the site ID comes from the SLILoggerConfig of the associated site
            // and stays empty if there is no such config. Without a database, the OnGetSiteID
            // handler may fill it, and with no handler attached it stays empty.
            if (objExportInfo.Database != null)
            {
                PWObject objAssociatedSite = DataBase.GetAssociatedSite(a_objPWObject);
                objConfigData = objExportInfo.Database.GetConfigData(objAssociatedSite, typeof(SLILoggerConfig)) as SLILoggerConfig;
    
                if (objConfigData != null)
                    strSiteID = objConfigData.SiteID;
            }
            else
				if (OnGetSiteID != null)
					OnGetSiteID(ref strSiteID, objLoggingFunction);

           
            // Readings of any other type produce no file and leave the count unchanged.
            if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Process)
            {
                WINSFile objWINSFile = new WINSFile(((IPlugInFileFormat)this).TextEncoding);

                objWINSFile.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime);

                objWINSFile.NoDataValue = m_objCustomWINSSettings.NoDataValue;
                objWINSFile.Title = resourceManager.GetString("srWaterIndustryStandardFile");
                objWINSFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;
                // This changes the shared settings object, so "prn" becomes ".prn" for this and
                // every later export and for later SaveSettings calls.
                if (!m_objCustomWINSSettings.DefaultExtension.StartsWith("."))
                    m_objCustomWINSSettings.DefaultExtension = "." + m_objCustomWINSSettings.DefaultExtension;

				// The name comes from AdvancedSetupForm.CreateFileName, using the finish time, the
				// logging function, the site ID and the naming settings, and is joined to
				// OutputPath.
				string strFilename = Path.Combine(((IPlugInFileFormat)this).OutputPath,
					AdvancedSetupForm.CreateFileName(objExportInfo.FinishTime, objLoggingFunction, m_objCustomWINSSettings.FormatFlags,
					strSiteID, m_objCustomWINSSettings.FileNameSeparator, m_objCustomWINSSettings.DateFormat, m_objCustomWINSSettings.DefaultExtension, m_objCustomWINSSettings.AlterChannel));

				// Only writes that WriteFile reports as successful are counted.
				if (objWINSFile.WriteFile(strFilename, ""))
                    objExportInfo.SuccessfulExportCount++;

            }           
        }

        /// <summary>
        /// Asks the OnGetSiteID handler for a site ID, starting from an empty string, and returns
        /// empty when no handler is attached.
        /// </summary>
        private string GetSiteIDEx(LoggingFunction lf)
        {

			if (OnGetSiteID != null)
			{
				string strSiteID = "";
				OnGetSiteID(ref strSiteID, lf);
				return strSiteID;
			}

            return "";
        }

        private DateTime CheckAutoExportDates(DateTime a_dtOriginalTime)
        {
            return a_dtOriginalTime.AddDays(-m_objCustomWINSSettings.NumberOfDays);
        }


        /// <summary>
        /// Moves the selected start forward only. With SelectedDataEnd on the 20th and NumberOfDays
        /// 14, a start on the 1st becomes the 6th, while a start on the 10th is left alone.
        /// </summary>
        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtOriginalTime, PWObject a_objPWObject)
        {
            DateTime dtNewStartTime = a_objPWObject.SelectedDataEnd.AddDays(-m_objCustomWINSSettings.NumberOfDays);
            if (dtNewStartTime > a_dtOriginalTime)
                a_objPWObject.SelectedDataStart = dtNewStartTime;
        }

        //Function is passed from the Recurse Objects Function
        private PWObject ExportLoggedData(PWObject a_objPWObject, object a_objExportInfo)
        {
            // This callback returns null in every case.
            PWObject objPWObj = null;

            // Other object types are passed over, and a null result from GetLoggedData also skips
            // export.
            if (a_objPWObject.DataObjectType == ObjectType.EventLoggingFunction)
            {
                ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;
                LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);
                if (objLoggingFunction != null)
                    ExportObject(objLoggingFunction, objExportInfo, a_objPWObject);
            }
            return objPWObj; 
        }

        #endregion

    }
}
