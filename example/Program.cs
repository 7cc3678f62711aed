/*
 * Acts as the host application from the command line. It loads the database XML, or starts an
 * empty database when the file is missing, and wraps it in a Host. The first argument then picks
 * one of three jobs: import files through the import plug-in, export the whole tree through one of
 * five file formats, or open the SLI site ID editor. Each job that finishes writes the database
 * back to the same path it was read from. A usage error or an unknown format ID returns exit code
 * 2 before anything is saved.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.Utilities;

namespace Valmebex.WINSFormat.Example
{
    /// <summary>
    /// The start: does the host application's part, creating the plug-in's classes, handing them
    /// the host and its database, and calling them the way the host does.
    /// </summary>
    public static class Program
    {
        private const string USAGE = "usage: Example import <database.xml> <file>...\n"
            + "       Example export <database.xml> <WINS|InfoWorks|CustomWINS|SCX6|SLI> <output folder> [--options] [--new] [--timed]\n"
            + "       Example siteids <database.xml>";

        [STAThread]
        public static int Main(string[] astrArgs)
        {
            // Only the argument count is checked here. "import" needs at least one file after the
            // database, and "export" needs a format ID and a folder. For example, "export db.xml
            // SLI" has three arguments and fails, while "siteids db.xml" with two passes.
            if (astrArgs.Length < 2 || (astrArgs[0] == "import" && astrArgs.Length < 3) || (astrArgs[0] == "export" && astrArgs.Length < 4))
            {
                Console.Error.WriteLine(USAGE);
                return 2;
            }
            string strDatabase = astrArgs[1];
            // When the database file does not exist yet, the Save at the end creates it at this
            // path.
            Host objHost = new Host(File.Exists(strDatabase) ? DataBase.Load(strDatabase) : new DataBase());
            switch (astrArgs[0])
            {
                case "import":
                    // The file names are every argument from index 2 on; "import db.xml a.csv
                    // b.csv" gives { "a.csv", "b.csv" }.
                    string[] astrFiles = new string[astrArgs.Length - 2];
                    Array.Copy(astrArgs, 2, astrFiles, 0, astrFiles.Length);
                    int iFilesRead = Import(objHost, astrFiles);
                    // The database goes in as the recursion data because the static callback needs
                    // it to look up each object's logged data.
                    objHost.Database.RootPWObject.RecurseObjects(PrintLoggingFunction, objHost.Database);
                    Console.WriteLine("Files read: {0}", iFilesRead);
                    break;
                case "export":
                    IPlugInFileFormat objFormat = null;
                    // FormatID must equal the argument exactly, with case counting; when no format
                    // matches, objFormat stays null and the usage text is shown.
                    foreach (IPlugInFileFormat objEach in new IPlugInFileFormat[] { new WINSFileExport(), new InfoWorksFormat(), new CustomWINSFileExport(), new SCX6FileExport(), new SLIFileExport() })
                    {
                        if (objEach.FormatID == astrArgs[2])
                            objFormat = objEach;
                    }
                    if (objFormat == null)
                    {
                        Console.Error.WriteLine(USAGE);
                        return 2;
                    }
                    // The flags are found by substring search in the joined tail, so their order
                    // does not matter. With exactly four arguments the count is 0, the text is
                    // empty and all three flags are false.
                    string strOptions = string.Join(" ", astrArgs, 4, astrArgs.Length - 4);
                    int iWritten = Export(objHost, objFormat, astrArgs[3], strOptions.Contains("--options"), strOptions.Contains("--new"), strOptions.Contains("--timed"));
                    Console.WriteLine("Files written: {0}", iWritten);
                    break;
                case "siteids":
                    EditSiteIDs(objHost);
                    break;
                default:
                    Console.Error.WriteLine(USAGE);
                    return 2;
            }
            objHost.Database.Save(strDatabase);
            return 0;
        }

        /// <summary>
        /// Asks the import plug-in for its file type, then has it import the files; returns the
        /// count of files read.
        /// </summary>
        public static int Import(Host objHost, string[] astrFiles)
        {
            // Host must be set before Init. The "getimportnativeinfo" command fills ArgOut with an
            // ArrayList whose first item describes the file type, and that item's Tag goes back in
            // the import argument.
            IPlugBI objPlugIn = new WINSFileImport();
            objPlugIn.Host = objHost;
            objPlugIn.Init();
            PlugCmd objInfoCmd = new PlugCmd(null, objPlugIn.PlugID, "getimportnativeinfo", null);
            objPlugIn.Exec(objInfoCmd);
            FileSelectInfo objFileSelectInfo = (FileSelectInfo)((ArrayList)objInfoCmd.ArgOut)[0];
            Console.WriteLine("{0}: {1}", objFileSelectInfo.Description, objFileSelectInfo.Filter);

            ImportNativeArg objArg = new ImportNativeArg();
            objArg.Files = astrFiles;
            objArg.FileSelectInfoTag = objFileSelectInfo.Tag;
            objArg.UI = new PWProgressBar();
            PlugCmd objImportCmd = new PlugCmd(null, objPlugIn.PlugID, "importfile", objArg);
            objPlugIn.Exec(objImportCmd);
            objPlugIn.Term();
            // The import command's ArgOut holds the number of files read, boxed, and Term has
            // already run by this point.
            return (int)objImportCmd.ArgOut;
        }

        /// <summary>
        /// Exports the whole database in the format, with its settings from the host's config file;
        /// returns the count of files written.
        /// </summary>
        /// <param name="blnOptions">show the format's options first, and on OK save its settings</param>
        /// <param name="blnNew">hand each logging function over as newly received data</param>
        /// <param name="blnTimed">a timed export: the format may move the selection's start</param>
        public static int Export(Host objHost, IPlugInFileFormat objFormat, string strOutputPath, bool blnOptions, bool blnNew, bool blnTimed)
        {
            // Only formats that are also plug-ins get the host; the others export without one.
            IPlugBI objFormatPlugIn = objFormat as IPlugBI;
            if (objFormatPlugIn != null)
                objFormatPlugIn.Host = objHost;
            // The SLI and Custom WINS formats ask for site IDs through OnGetSiteID, which
            // Host.GetSiteID answers from the site's SLILoggerConfig.
            if (objFormat is SLIFileExport)
                ((SLIFileExport)objFormat).OnGetSiteID += objHost.GetSiteID;
            if (objFormat is CustomWINSFileExport)
                ((CustomWINSFileExport)objFormat).OnGetSiteID += objHost.GetSiteID;

            ConfigFile objConfigFile = new ConfigFile();
            // Saved settings live under an "Export" element, in a child named by FormatID. Without
            // that child, GetSettings is skipped and the format keeps its defaults.
            XmlElement objExport = objConfigFile.GetXMLElement("Export");
            if (objExport == null)
                objExport = objConfigFile.CreateElement("Export");
            XmlElement objSettings = objExport[objFormat.FormatID];
            if (objSettings != null)
                objFormat.GetSettings(objSettings);
            // The options dialog appears only with --options. Settings are written and the config
            // file saved only on OK, and the child element is added the first time.
            if (blnOptions && objFormat.ShowAdvancedExportOptions(((IHostBI)objHost).MainForm, blnTimed) == DialogResult.OK)
            {
                if (objSettings == null)
                    objSettings = (XmlElement)objExport.AppendChild(objExport.OwnerDocument.CreateElement(objFormat.FormatID));
                objFormat.SaveSettings(objSettings);
                objConfigFile.Save();
            }

            Directory.CreateDirectory(strOutputPath);
            objFormat.OutputPath = strOutputPath;
            PWObject objRoot = objHost.Database.RootPWObject;
            // The selection always ends now. With --timed, CheckAutoExportDates gets the current
            // start and may move it, and the start is printed afterwards.
            objRoot.SelectedDataEnd = DateTime.Now;
            if (blnTimed)
            {
                objFormat.CheckAutoExportDates(objRoot.SelectedDataStart, objRoot);
                Console.WriteLine("Selection starts {0:s}", objRoot.SelectedDataStart);
            }
            // Without --new, a single ExportObject call covers the whole tree, and the count it
            // returns is passed straight back.
            if (!blnNew)
                return objFormat.ExportObject(objRoot, new ExportPlugIn(objHost));

            // as for newly received data: each logging function of the format's object type
            DateTime dtStarted = DateTime.Now.AddSeconds(-1);
            objRoot.RecurseObjects(delegate(PWObject objPWObject, object objData)
            {
                LoggingFunction objLoggingFunction = objHost.Database.GetLoggedData(objPWObject);
                // Only objects that have logged data and whose object type equals the format's
                // supported type are handed over, each with its full span from first to last
                // reading.
                if (objLoggingFunction != null && objPWObject.DataObjectType == objFormat.SupportedObjectTypes)
                {
                    ExportInfo objExportInfo = new ExportInfo();
                    objExportInfo.StartTime = objLoggingFunction.DataStart;
                    objExportInfo.FinishTime = objLoggingFunction.DataFinish;
                    objExportInfo.currentPWObject = objPWObject;
                    objFormat.ExportObject(null, objLoggingFunction, objExportInfo);
                }
                return null;
            }, null);
            // The count is every file in the folder last written no earlier than one second before
            // the export began. Files overwritten, not only files created, count too.
            int iWritten = 0;
            foreach (string strFile in Directory.GetFiles(strOutputPath))
            {
                if (File.GetLastWriteTime(strFile) >= dtStarted)
                    iWritten++;
            }
            return iWritten;
        }

        /// <summary>
        /// Clicks the SLI plug-in's Edit Site IDs menu item.
        /// </summary>
        public static void EditSiteIDs(Host objHost)
        {
            IPlugBI objPlugIn = new SLIFileExport();
            objPlugIn.Host = objHost;
            // This relies on the Edit Site IDs item being the first of the plug-in's menu items.
            objPlugIn.MenuItems[0].PerformClick();
        }

        private static PWObject PrintLoggingFunction(PWObject objPWObject, object objData)
        {
            LoggingFunction objLoggingFunction = ((DataBase)objData).GetLoggedData(objPWObject);
            if (objLoggingFunction != null)
            {
                int iCount = 0;
                double dValue;
                DateTime dtTime;
                // Every reading is walked from DateTime.MinValue to DateTime.MaxValue, no-value
                // readings included, only to count them.
                for (bool blnMore = objLoggingFunction.GetFirstReading(out dValue, out dtTime, DateTime.MinValue, true); blnMore;
                    blnMore = objLoggingFunction.GetNextReading(out dValue, out dtTime, DateTime.MaxValue))
                    iCount++;
                // Units are printed abbreviated, the interval in seconds and the start in sortable
                // form.
                Console.WriteLine("{0} | {1} | {2} | {3} | {4} | {5} s | {6:s} | {7} readings", objLoggingFunction.SiteName, objLoggingFunction.FullDescription,
                    objLoggingFunction.Type, objLoggingFunction.DataUnits.ToString(true), objLoggingFunction.ReadingsType,
                    objLoggingFunction.DataInterval.TotalSeconds, objLoggingFunction.DataStart, iCount);
            }
            return null;
        }
    }
}
