// Stand-in for the host application's library PrimeWorks.PlugIn: the interfaces through which the
// host and its plug-ins call each other. It is not the host's code; it holds only the members used.
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;
using PrimeWorks.DataBaseLibrary;

namespace PrimeWorks.PlugIn
{
    /// <summary>
    /// A plug-in as the host sees it.
    /// </summary>
    public interface IPlugBI
    {
        string PlugID { get; }
        string Name { get; }
        string Version { get; }
        IHostBI Host { get; set; }
        bool Exec(PlugCmd objPlugCommand);
        bool Support(string strAction);
        void Init();
        void Term();
        IPlugInForm CreateForm(int iPlugInFormID, object objData);
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        PWMenuItem[] MenuItems { get; }
        PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject);
        PWTabPage[] PropertyPages { get; }
    }

    /// <summary>
    /// The host as a plug-in sees it; the host program implements it.
    /// </summary>
    public interface IHostBI
    {
        AppInfo GetAppInfo();
        bool Execute(PlugCmd objPlugCommand);
        /// <summary>
        /// The plug-in's form of that ID that is open, or null.
        /// </summary>
        IPlugInForm GetPlugInForm(IPlugBI objPlugIn, int iPlugInFormID);
        /// <summary>
        /// Has the plug-in create its form of that ID, and shows it.
        /// </summary>
        IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags eFlags);
        Form MainForm { get; }
    }

    /// <summary>
    /// A file format that the host exports to.
    /// </summary>
    public interface IPlugInFileFormat
    {
        Encoding TextEncoding { get; set; }
        string FormatID { get; }
        string DisplayName { get; }
        string[] FileExtensions { get; }
        string FileTypeDescription { get; }
        ObjectType SupportedObjectTypes { get; }
        void GetSettings(XmlElement objXmlElement);
        void SaveSettings(XmlElement objXmlNode);
        string OutputPath { get; set; }
        bool ImportSupport { get; }
        LoggingFunction[] ImportFile(string strFilename);
        bool ExportSupport { get; }
        bool EnableAdvancedExportOptions { get; }
        bool EnableMinuteOfDayExportOption { get; }
        bool EnableSelectedLocationExportOption { get; }
        bool EnableFrequencyExportOption { get; }
        bool CanExportAll { get; }
        void ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn);
        bool CanExport(PWObject a_PWObject);
        FileAction FileActionProperty { get; set; }
        DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport);
        /// <summary>
        /// Exports the selection; returns the count of files written.
        /// </summary>
        int ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn);
        void ExportObject(EventData evt, object data);
        /// <summary>
        /// Exports one logging function, as the host does for newly received data.
        /// </summary>
        void ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data);
        void CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject);
    }

    /// <summary>
    /// A window of a plug-in that the host shows.
    /// </summary>
    public interface IPlugInForm
    {
    }

    /// <summary>
    /// What the host hands its plug-ins.
    /// </summary>
    public class AppInfo
    {
        public object Database;
    }

    /// <summary>
    /// A command between the host and a plug-in.
    /// </summary>
    public class PlugCmd
    {
        public IPlugBI Sender;
        public string Target;
        public string Cmd;
        public object ArgIn;
        public object ArgOut;

        public PlugCmd(IPlugBI objSender, string strTarget, string strCmd, object objArgIn)
        {
            Sender = objSender;
            Target = strTarget;
            Cmd = strCmd;
            ArgIn = objArgIn;
        }
    }

    /// <summary>
    /// A file type that an import plug-in reads.
    /// </summary>
    public class FileSelectInfo
    {
        public readonly string Tag;
        public readonly string Description;
        public readonly string Filter;

        public FileSelectInfo(string strTag, string strDescription, string strFilter)
        {
            Tag = strTag;
            Description = strDescription;
            Filter = strFilter;
        }
    }

    /// <summary>
    /// The files of an "importfile" command.
    /// </summary>
    public class ImportNativeArg
    {
        public string[] Files;
        public string FileSelectInfoTag;
        public PWProgressBar UI;
    }

    /// <summary>
    /// What is done where an export file exists.
    /// </summary>
    public enum FileAction
    {
        New,
        Replace,
        Error
    }

    public enum PlugInFormFlags
    {
        None = 0
    }

    public class PlugInPropertiesEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A menu item that a plug-in adds to the host's menu.
    /// </summary>
    public class PWMenuItem
    {
        public readonly string Text;
        public readonly string Category;
        public readonly IPlugBI PlugIn;
        public event EventHandler Click;

        public PWMenuItem(string strText, string strCategory, IPlugBI objPlugIn)
        {
            Text = strText;
            Category = strCategory;
            PlugIn = objPlugIn;
        }

        public void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class PWContextMenuItem
    {
    }

    public class PWStatusBarPanel
    {
    }

    public class PWToolBar
    {
    }

    public class PWTabPage
    {
    }

    /// <summary>
    /// The time range and database of an export, as the host hands it to ExportObject.
    /// </summary>
    public class ExportInfo
    {
        public int SuccessfulExportCount;
        public DateTime StartTime;
        public DateTime FinishTime;
        public DataBase Database;
        /// <summary>
        /// The object whose logging function is exported.
        /// </summary>
        public PWObject currentPWObject;
    }
}
