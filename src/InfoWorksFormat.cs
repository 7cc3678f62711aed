/*
 * Exports logged channel data as text files through the plug-in file-format interface, under the
 * format ID "InfoWorks". The host calls ExportObject with a tree object. That call switches the
 * thread culture to en-GB, fills an ExportInfo with the database and the selected time window, and
 * walks the tree with the private ExportObject callback. The callback fetches each logger
 * channel's data and hands it to the LoggingFunction overload, which fills a WINSFile for the
 * window, names the file from site and description, writes it and counts each successful write in
 * the shared ExportInfo.
 */
using System;
using PrimeWorks.CommonData;
using System.IO;
using System.Xml;
using System.Resources;
using System.Reflection;
using PrimeWorks.PlugIn;
using PrimeWorks.DataBaseLibrary;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Text;

namespace Valmebex.WINSFormat
{
    public class InfoWorksFormat : IPlugInFileFormat
    {
        /// <summary>
        /// Carries state through one export walk: the window every channel is cut to, the database
        /// channels are read from, and the running count of files written.
        /// </summary>
        private class ExportInfo
        {
            /// <summary>
            /// Incremented once per file that WriteFile reports as written, then returned as the
            /// result of the PWObject export.
            /// </summary>
            public int SuccessfulExportCount;
            public DateTime StartTime = new DateTime();
            public DateTime FinishTime = new DateTime();
            public DataBase Database;
        }

        /// <summary>
        /// GetString looks strings up in the current UI culture, which the export does not change.
        /// </summary>
        private static ResourceManager resourceManager 
            = new ResourceManager("Valmebex.WINSFormat.Language", 
            Assembly.GetExecutingAssembly());

        public static string DefaultExtension = "prn";
        private bool m_bDateStamp;
        private FileAction m_enFileAction;
        private string m_strOutputPath = @"C:\PrimeWorks\Export";

        /// <summary>
        /// Every WINSFile this class creates gets this encoding, so set it before exporting to
        /// change how files are encoded.
        /// </summary>
        public InfoWorksFormat()
        {
            ((IPlugInFileFormat)this).TextEncoding = Encoding.Default;
        }

        #region IPlugInFileFormat Members
        Encoding IPlugInFileFormat.TextEncoding
        {
            get;
            set;
        }
        string IPlugInFileFormat.FormatID
        {
            get { return "InfoWorks"; }
        }
        string IPlugInFileFormat.DisplayName
        {
            get { return resourceManager.GetString("srInfoWorksFileFormat"); }
        }
        string[] IPlugInFileFormat.FileExtensions
        {
            // Returns a new array on each call; only the first entry, ".prn", is used when naming
            // exported files.
            get { return new string[] { ".prn", ".wins", ".csv" }; }
        }
        string IPlugInFileFormat.FileTypeDescription
        {
            get { return resourceManager.GetString("srInfoWorksFiles"); }
        }
        ObjectType IPlugInFileFormat.SupportedObjectTypes
        {
            get { return ObjectType.LoggerChannel; }
        }
        void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
        {
        }
        void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
        {
        }
        string IPlugInFileFormat.OutputPath
        {
            get { return m_strOutputPath; }
            set { m_strOutputPath = value; }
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
            get { return false; }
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
            get { return m_enFileAction; }
            set { m_enFileAction = value; }
        }
        DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(
            IWin32Window objOwner, bool bAutoExport)
        { return DialogResult.OK; }

        int IPlugInFileFormat.ExportObject(PWObject a_objPWObject, IPlugBI a_objExportPlugIn)
        {
            // Return the count of items exported.
            int intExported = 0;
            // Saved so the finally block can put it back even when the walk throws.
            CultureInfo objOldCulture = Thread.CurrentThread.CurrentCulture;
            try // restore culture
            {
                // Culture-sensitive formatting during the walk then follows en-GB rather than the
                // user's settings.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                ExportInfo exportInfo = new ExportInfo();
                exportInfo.Database = a_objExportPlugIn.Host.GetAppInfo().Database
                    as DataBase;
                exportInfo.StartTime = a_objPWObject.SelectedDataStart;
                exportInfo.FinishTime = a_objPWObject.SelectedDataEnd;
                exportInfo.SuccessfulExportCount = 0;
                // Each visited object goes to the private ExportObject with the same exportInfo,
                // so counts from all channels collect in one place.
                a_objPWObject.RecurseObjects(ExportObject, exportInfo);
                intExported += exportInfo.SuccessfulExportCount;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objOldCulture;
            }
            return intExported;
        }

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        {
        }

        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata,
            LoggingFunction lfnewdata, object data)
        {
            // New data wins over existing data when both are given; the private callback passes
            // only new data.
            LoggingFunction lf = lfnewdata == null ? lfexistingdata : lfnewdata;
            ExportInfo exportInfo = data as ExportInfo;
            // A caller that passes null or another type gets the channel's own full data range as
            // the window, and the count then lives only in this local object.
            if (exportInfo == null)
            {
                exportInfo = new ExportInfo();
                exportInfo.StartTime = lf.DataStart;
                exportInfo.FinishTime = lf.DataFinish;
            }
            WINSFile wins = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
            // The file is filled before the name is built because the date stamp reads
            // ReadingsStart from the filled file.
            wins.FromLoggingFunction(lf, exportInfo.StartTime, exportInfo.FinishTime);
            // Writes the title, site, channel description and time information, and leaves out
            // notes, pressure extremes, flow total, calibration, site number and the XiLog host
            // layout.
            wins.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site
                | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;

            // A leading space, then fourteen digits with no separators: the year padded to four,
            // and month, day, hour, minute and second to two each, so month 3 shows as 03.
            string date = String.Format(" {0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}",
                wins.ReadingsStart.Year, wins.ReadingsStart.Month, wins.ReadingsStart.Day,
                wins.ReadingsStart.Hour, wins.ReadingsStart.Minute, wins.ReadingsStart.Second);
            string path;
            string ext = ((IPlugInFileFormat)this).FileExtensions[0];
            // The whole name, extension and stamp included, goes through ValidFileName. Example:
            // site S1, description Flow and no stamp give S1 - Flow.prn in the output folder.
            if (m_bDateStamp)
            {
                // Site and description go into the file name, with '_' for characters a file name
                // can't hold, so channels sharing both map to the same file.
                path = Path.Combine(((IPlugInFileFormat) this).OutputPath,
                    WINSFile.ValidFileName(lf.SiteName + " - " + lf.FullDescription + date + ext));
            }
            else
            {
                path = Path.Combine(((IPlugInFileFormat)this).OutputPath,
                    WINSFile.ValidFileName(lf.SiteName + " - " + lf.FullDescription + ext));
            }
            if (wins.WriteFile(path, "", true, true))
            {
                exportInfo.SuccessfulExportCount++;
            }
        }

        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime,
            PWObject a_objPWObject)
        {
        }
        #endregion

        /// <summary>
        /// Tree-walk callback: it acts only on logger channels, asks the database for their logged
        /// data and skips channels that have none. It always returns null.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            PWObject objNewPWObject = null;
            if (a_objPWObject.DataObjectType == ObjectType.LoggerChannel)
            {
                ExportInfo exportInfo = (ExportInfo)a_objExportInfo;
                // For each logger channel, export the data.
                LoggingFunction lfData = exportInfo.Database.GetLoggedData(a_objPWObject);
                if (lfData != null)
                {
                    ((IPlugInFileFormat)this).ExportObject(null, lfData, exportInfo);
                }
            }
            return objNewPWObject;
        }
    }
}
