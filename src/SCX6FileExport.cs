using System;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.IO;
using System.Globalization;

using PrimeWorks.PlugIn;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;

namespace Valmebex.WINSFormat
{
    /// <summary>
    /// SCX6 File Export.
    /// </summary>
    public class SCX6FileExport : IPlugInFileFormat
    {
        //
        // Instance data.
        //

        private FileAction m_enFileAction;
        private SCX6Settings m_objSCX6Settings = new SCX6Settings();
        private string m_strOutputPath = @"C:\PrimeWorks\Export";

        /// <summary>
        /// Display strings are looked up by key in the Language resources in this assembly.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

        /// <summary>
        /// SCX6 Format.
        /// </summary>
        public SCX6FileExport()
        {
            ((IPlugInFileFormat)this).TextEncoding = Encoding.Default;
        }

        /// <summary>
        /// File Format ID.
        /// </summary>
        string IPlugInFileFormat.FormatID
        {
            get
            {
                return "SCX6";
            }
        }

        /// <summary>
        /// Display Name
        /// </summary>
        string IPlugInFileFormat.DisplayName
        {
            get
            {
                return resourceManager.GetString("srSCX6 File Format");
            }
        }

        /// <summary>
        /// File extensions
        /// </summary>
        string[] IPlugInFileFormat.FileExtensions
        {
            get
            {
                // Null means this format declares no file extensions. It only writes .prn files on
                // export.
                return null;
            }
        }

        /// <summary>
        /// File type description.
        /// </summary>
        string IPlugInFileFormat.FileTypeDescription
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Object types that are supported by this format.
        /// </summary>
        ObjectType IPlugInFileFormat.SupportedObjectTypes
        {
            get
            {
                return ObjectType.LoggingFunction;
            }
        }

        /// <summary>
        /// Character encoding that is used for files.
        /// </summary>
        Encoding IPlugInFileFormat.TextEncoding
        {
            get;
            set;
        }

        /// <summary>
        /// Appends XML information to the supplied XML object used for persisting the settings.
        /// </summary>
        void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
        {
        }

        /// <summary>
        /// Allows the format to read the saved settings from the supplied XML node.
        /// </summary>
        void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
        {
        }

        /// <summary>
        /// Path on database root where files are read+write.
        /// </summary>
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

        /// <summary>
        /// TRUE if this format supports import.
        /// </summary>
        bool IPlugInFileFormat.ImportSupport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Import File.
        /// </summary>
        /// <param name="strFilename">Filename to import</param>
        LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename)
        {
            return null;
        }

        /// <summary>
        /// TRUE if this format supports export.
        /// </summary>
        bool IPlugInFileFormat.ExportSupport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// TRUE if this format supports specifying advanced export options in database.
        /// </summary>
        bool IPlugInFileFormat.EnableAdvancedExportOptions
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// TRUE if this format supports MinuteOfDay option.
        /// </summary>
        bool IPlugInFileFormat.EnableMinuteOfDayExportOption
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// TRUE if the format supports exporting of selected location.
        /// </summary>
        bool IPlugInFileFormat.EnableSelectedLocationExportOption
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// TRUE if this plugin format either supports Export Frequency option.
        /// </summary>
        bool IPlugInFileFormat.EnableFrequencyExportOption
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns TRUE if ExportAll is suported and exporting database support.
        /// </summary>
        bool IPlugInFileFormat.CanExportAll
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Export Database.
        /// </summary>
        /// <param name="a_PWRoot">Root object.</param>
        /// <param name="objExportPlugIn">Export plug-in.</param>
        void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
        {
        }

        /// <summary>
        /// Returns TRUE when this object can be exported.
        /// </summary>
        /// <param name="a_PWObject">Object to export.</param>
        bool IPlugInFileFormat.CanExport(PWObject a_PWObject)
        {
            return true;
        }

        /// <summary>
        /// Delegate function that is used to Get Logger Logging configuration.
        /// </summary>
        public delegate LoggerConfig GetLoggerConfig(LoggingFunction lf);

        /// <summary>
        /// Handler to get the Logger configuration information.
        /// </summary>
        public event GetLoggerConfig OnGetLoggerConfig;

        /// <summary>
        /// FileActionProperty control options. New, Replace or error.
        /// </summary>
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

        /// <summary>
        /// Show Advanced Export Options in a dialog box.
        /// </summary>
        DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
        {
            // The settings are passed by reference so the dialog can change the flow units used by
            // later exports.
            using (SCX6AdvancedSetupForm objAdvancedSetupForm = new SCX6AdvancedSetupForm(this, ref m_objSCX6Settings))
            {
                return objAdvancedSetupForm.ShowDialog(objOwner);
            }
        }

        /// <summary>
        /// Perform export on the specified object.
        /// </summary>
        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            int iCount = 0;

            CultureInfo defaultCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Dates and numbers written into the file follow UK formatting whatever the user's
                // culture is. The finally block restores the caller's culture even when the export
                // throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                ExportInfo objExportInfo = new ExportInfo();
                // The database comes from the host application. If it is not a DataBase, the cast
                // gives null.
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;
                objExportInfo.SuccessfulExportCount = 0;

                // The export runs for every object under objPWObject. Each logging function that
                // writes a file adds to SuccessfulExportCount, and that total is what this method
                // returns.
                objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportInfo);

                iCount += objExportInfo.SuccessfulExportCount;
            }
            finally 
            {
                Thread.CurrentThread.CurrentCulture = defaultCulture;
            }

            return iCount;
        }

        /// <summary>
        /// Perform export on the supplied event.
        /// </summary>
        void IPlugInFileFormat.ExportObject(PrimeWorks.CommonData.EventData evt, object data)
        {

        }

        /// <summary>
        /// Perform export on the supplied logging function.
        /// </summary>
        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data)
        {
            // New data wins when it is supplied. Otherwise the already-stored readings are
            // exported.
            LoggingFunction objLoggingFunction = (lfnewdata == null) ? lfexistingdata : lfnewdata;

            ExportInfo objExportInfo = (ExportInfo)data;

            // The phone number comes from the parent of the object that the export info is
            // currently on. It becomes the site name in the file.
            ExportObject(objLoggingFunction, data, objExportInfo.currentPWObject.Parent.PhoneNumber);
        }

        /// <summary>
        /// This function is called when a timed export has been performed.  Each time, the export process checks to if to see
        /// if any format specific dates have passed.  For example, XYZ format may require monthly dat files to be created
        /// when the month changes.  Or 12 monthly files to be created at year end.
        /// This method simply allows format to check the configuartion and the current time and perform extra export processing
        /// as format specific.
        /// </summary>
        /// <param name="a_objPWObject">Configuration of this Export Format plug-in.</param>
        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject)
        {
        }

        /// <summary>
        /// Exports the specified PWObject using the specified appInfo
        /// </summary>
        /// <param name="a_objPWObject">PWObject to be exported.</param>
        /// <param name="a_objExportInfo">Information required for export.</param>
        /// <returns>A PWObject to export next.  Null to resume normal recursion.</returns>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            PWObject objOverridePWObject = null;

            // Only logging functions are exported. Every other object type is passed over, and
            // recursion continues.
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
            {
                ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;

                // Objects with no logged data produce no file.
                LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);
                if (objLoggingFunction != null)
                {
                    objExportInfo.Database.GetConfigData(a_objPWObject, false);
                    ExportObject(objLoggingFunction, objExportInfo, a_objPWObject.Parent.PhoneNumber);
                }
            }

            // Always null, so the recursion is never redirected.
            return objOverridePWObject;
        }

        /// <summary>
        /// Exports the Logging Function.
        /// </summary>
        /// <param name="objLoggingFunction">Existing Logging Function</param>
        /// <param name="data">Millis Export Info</param>
        /// <param name="phonenumber">Phone number of the logger</param>
        private void ExportObject(LoggingFunction objLoggingFunction, object data, string phonenumber)
        {
            ExportInfo objExportInfo = data as ExportInfo;
            // Without export info from a recursive export, the whole span of the logging
            // function's data is exported. The count then goes to a local object that nobody
            // reads.
            if (objExportInfo == null)
            {
                objExportInfo = new ExportInfo();
                objExportInfo.StartTime = objLoggingFunction.DataStart;
                objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            }

            // Only averaged readings are written. Other reading types produce no file and do not
            // add to the count.
            if (objLoggingFunction.ReadingsType == ReadingsTypeEnum.Average)
            {
                WINSFile objWinsFile = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
                objWinsFile.AutoNumberChannels = false;

                // Flow channels are converted to the flow units chosen in the settings dialog.
                // Every other channel type keeps its own units.
                objWinsFile.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime, -1, (objLoggingFunction.Type == LoggingFunctionEnum.Flow) ? m_objSCX6Settings.FlowUnits : objLoggingFunction.DataUnits);

                ChannelData objChannel = (ChannelData)objWinsFile.Channels[0];

                objWinsFile.Title = resourceManager.GetString("srWaterIndustryStandardFile");

                // Site

                // Take the site from the log's phone number
                string phoneNo = "";

                // A null phone number is treated as empty, so the StartsWith checks below never
                // see null.
                if (phonenumber != null)
                {
                    phoneNo = phonenumber;
                }

                // Turns an international UK number into national format, e.g. "+447700900123"
                // becomes "07700900123".
                if (phoneNo.StartsWith("+44"))
                {
                    phoneNo = "0" + phoneNo.Substring(3);
                }
                // If the number is sent from Millisites and their SIM issued by Tele2, the phone number would prefix "44" like 4477777123456
                else if (phoneNo.StartsWith("44"))
                {
                    // The same conversion for numbers sent without the plus sign, e.g.
                    // "447700900123" becomes "07700900123". Any number that starts with 44 is
                    // rewritten this way.
                    phoneNo = "0" + phoneNo.Substring(2);
                }

                // When there is no phone number, the site name set by FromLoggingFunction is kept.
                if (phoneNo.Length > 0)
                {
                    objWinsFile.SiteName = phoneNo;
                }

                // These flags choose which header sections WriteFile puts in the file.
                objWinsFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site
                    | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;


                // The stamp is " - " followed by the readings start date as a four-digit year and
                // a two-digit month and day, zero padded. It uses the first reading, not the
                // requested start time.
                string strDateTimeStamp = String.Format(" - {0:D4}{1:D2}{2:D2}", objWinsFile.ReadingsStart.Year, objWinsFile.ReadingsStart.Month,
                    objWinsFile.ReadingsStart.Day);

                // The name is built from the site name, the channel description and the start
                // date, with a .prn extension. Characters a file name can't hold become '_'.
                string strFilename = Path.Combine(((IPlugInFileFormat)this).OutputPath, WINSFile.ValidFileName(objLoggingFunction.SiteName +
                    " - " + objLoggingFunction.FullDescription + strDateTimeStamp + ".prn"));

                // Only files that WriteFile reports as written are counted.
                if (objWinsFile.WriteFile(strFilename, ""))
                {
                    objExportInfo.SuccessfulExportCount++;
                }
            }
        }
    }
}
