/*
 * Exports logged channel data as text files under the format ID "WINS", using the same plug-in
 * interface and tree walk as the InfoWorks export. The host calls ExportObject with a tree object.
 * That call sets the thread culture to en-GB, fills an ExportInfo with the database and selected
 * window, and walks the tree with the private callback, which forwards each logger channel's data.
 * The LoggingFunction overload moves the readings start back one data interval, names the file
 * from site and description, writes it and counts each success in the shared ExportInfo.
 */
using System;
using System.IO;
using PrimeWorks.CommonData;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Resources;
using System.Reflection;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using System.Text;
using System.Windows.Forms;

namespace Valmebex.WINSFormat
{
    public class WINSFileExport : IPlugInFileFormat
    {
        public static string DefaultExtension = "prn";
        private static ResourceManager resourceManager = new ResourceManager(
            "Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

        private bool m_bDateStamp;
        private FileAction m_enFileAction;
        private string m_strOutputPath = @"C:\PrimeWorks\Export";

        /// <summary>
        /// Sets the encoding handed to every WINSFile this class creates.
        /// </summary>
        public WINSFileExport()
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
            get { return "WINS"; }
        }
        string IPlugInFileFormat.DisplayName
        {
            get { return resourceManager.GetString("srWINSFileFormat"); }
        }
        string[] IPlugInFileFormat.FileExtensions
        {
            get { return new string[] { ".prn", ".wins", ".csv" }; }
        }
        string IPlugInFileFormat.FileTypeDescription
        {
            get { return resourceManager.GetString("srWINSFiles"); }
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
        DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
        { return DialogResult.OK; }

        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            // Return the count of items exported.
            int intExported = 0;
            // Restored in the finally block, even when the walk throws.
            CultureInfo objOldCulture = Thread.CurrentThread.CurrentCulture;
            try // restore culture
            {
                // Culture-sensitive formatting during the walk follows en-GB rather than the
                // user's settings.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                ExportInfo exportInfo = new ExportInfo();
                exportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                exportInfo.StartTime = objPWObject.SelectedDataStart;
                exportInfo.FinishTime = objPWObject.SelectedDataEnd;
                exportInfo.SuccessfulExportCount = 0;
                // One ExportInfo is shared by every callback, so the returned total covers all
                // channels.
                objPWObject.RecurseObjects(ExportObject, exportInfo);
                intExported += exportInfo.SuccessfulExportCount;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objOldCulture;
            }
            return intExported;
        }

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        { }

        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingData,
            LoggingFunction lfnewdata, object a_objExportInfo)
        {
            // New data wins over existing data; the private callback passes only new data, which
            // may be null.
            LoggingFunction lf = lfnewdata == null ? lfexistingData : lfnewdata;

            // With no export info, the window is the channel's full range. This branch reads lf
            // before the null check below, so it needs a non-null channel.
            if (a_objExportInfo == null)
            {
                // Called without export info: use the whole data range.
                ExportInfo exportInfo = new ExportInfo();
                exportInfo.StartTime = lf.DataStart;
                exportInfo.FinishTime = lf.DataFinish;
                a_objExportInfo = exportInfo;
            }

            // A channel with no logged data writes nothing and leaves the count unchanged.
            if (lf != null)
            {
                ExportInfo exportInfo = (ExportInfo)a_objExportInfo;
                WINSFile wins = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
                wins.FromLoggingFunction(lf, exportInfo.StartTime, exportInfo.FinishTime);
                // Moves the start one data interval earlier, and the date stamp below reads this
                // shifted value. Example: with a 15-minute interval, readings starting at 10:15
                // are stamped 10:00.
                wins.ReadingsStart = wins.ReadingsStart.Subtract(wins.DataInterval);
                wins.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site
                    | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;

                // Only site and description go through ValidFileName; the stamp and extension are
                // appended afterwards. Example: site S1, description Flow and no stamp give S1 -
                // Flow.prn.
                string path = Path.Combine(((IPlugInFileFormat)this).OutputPath,
                    WINSFile.ValidFileName(String.Format("{0} - {1}", lf.SiteName, lf.FullDescription)));
                string ext = ((IPlugInFileFormat)this).FileExtensions[0];
                if (m_bDateStamp)
                {
                    // A space, then fourteen unseparated digits: four for the year and two each
                    // for month, day, hour, minute and second.
                    string date = String.Format(" {0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}",
                        wins.ReadingsStart.Year, wins.ReadingsStart.Month, wins.ReadingsStart.Day,
                        wins.ReadingsStart.Hour, wins.ReadingsStart.Minute, wins.ReadingsStart.Second);
                    path += date + ext;
                }
                else
                {
                    path += ext;
                }

                // Only a true result adds to the count.
                if (wins.WriteFile(path, ""))
                {
                    exportInfo.SuccessfulExportCount++;
                }
            }
        }

        void IPlugInFileFormat.CheckAutoExportDates(
            DateTime a_dtTime, PWObject a_objPWObject)
        { }

        #endregion

        /// <summary>
        /// Tree-walk callback for logger channels only; it always returns null. It forwards
        /// whatever the database returns, including null, and the overload above skips null data.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            PWObject objNewPWObject = null;
            if (a_objPWObject.DataObjectType == ObjectType.LoggerChannel)
            {
                ExportInfo exportInfo = (ExportInfo)a_objExportInfo;
                // For each logger channel, export the data.
                LoggingFunction lfData = exportInfo.Database.GetLoggedData(a_objPWObject);
                ((IPlugInFileFormat)this).ExportObject(null, lfData, a_objExportInfo);
            }
            return objNewPWObject;
        }
    }
}
