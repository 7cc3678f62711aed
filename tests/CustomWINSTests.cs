/*
 * Drives the Custom WINS export through Program.Export and checks its static file-name builder,
 * its settings round trip through an XML element, its timed-export start rule and its options
 * dialog. Settings reach the export through a CustomWINS element in HostConfig.xml, which
 * WriteSettings writes into Folder before the export reads it. Dialog tests queue their handler
 * with WhenShown before the export that opens the form. Results are read back from the files
 * written in Folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.WINSFormat.Example;
using Xunit;

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// The Custom WINS export and its options dialog.
    /// </summary>
    public class CustomWINSTests : TestBase
    {
        /// <summary>
        /// All four file-name parts at once. Both the settings round trip and the cancelled dialog
        /// expect this value, and the config file spells it as SiteName, SiteID, Channel, Date.
        /// </summary>
        private const CustomWINSSettings.FileFormatFlags ALL = CustomWINSSettings.FileFormatFlags.SiteName | CustomWINSSettings.FileFormatFlags.SiteID
            | CustomWINSSettings.FileFormatFlags.Channel | CustomWINSSettings.FileFormatFlags.Date;

        /// <summary>
        /// Overwrites the whole config, so the settings of an earlier call are gone. The caller
        /// passes the attributes already quoted as XML. The file lies in Folder, which TestBase
        /// makes the working directory.
        /// </summary>
        private void WriteSettings(string strAttributes)
        {
            File.WriteAllText(Path.Combine(Folder, "HostConfig.xml"), "<configuration><Export><CustomWINS " + strAttributes + " /></Export></configuration>");
        }

        [Fact]
        public void ExportsProcessFunctionsNamedByTheSettingsInTheConfigFile()
        {
            WriteSettings("fileFormatFlags=\"SiteID, Date\" fileNameSeparator=\"_\" extension=\"csv\" dateFormat=\"ddmmyy\"");
            // With only SiteID and Date set, the name is the sample site's ID, the separator, the
            // date in ddmmyy, and then the extension. The extension is given as csv without a dot.
            // Export returns the count of files written, one here.
            Assert.Equal(1, Program.Export(SampleHost(), new CustomWINSFileExport(), Folder, false, false, false));
            string[] astrLines = Lines("12345_080314.csv");
            Assert.Equal("'time',07/03/2014,00:15,15.0,'minutes',96", astrLines[3]);
            Assert.Equal("1.5", astrLines[4]);
        }

        [Fact]
        public void ExportsOnlyTheLastDaysOfProcessReadings()
        {
            // With one day kept, the header and first value below come from the last day of the
            // six hourly process readings.
            WriteSettings("numberOfDays=\"1\"");
            Host objHost = HostOf("<object type=\"Site\" name=\"S\"><sli siteID=\"7\" /><object type=\"EventLoggingFunction\" name=\"D1a\">"
                + Function("Flow", "l/s", "Process", 21600, "2014-03-01T00:00:00", "3600 7200 10800 14400 18000 21600") + "</object>"
                + "<object type=\"EventLoggingFunction\" name=\"D1b\">" + Function("Pressure", "m", "Daily", 86400, "2014-03-01T00:00:00", "1 2") + "</object></object>");
            // Only one file is written for the two functions. With no file-name flags in the
            // config, its name is site name, a space, the channel and .prn.
            Assert.Equal(1, Program.Export(objHost, new CustomWINSFileExport(), Folder, false, false, false));
            Assert.Equal(new string[] { "'time',01/03/2014,06:00,6.0,'hours',5", "0.333333333333333" }, new ArraySegment<string>(Lines("S Flow.prn"), 3, 2));

            // as new data, with the site ID from the host's OnGetSiteID
            WriteSettings("fileFormatFlags=\"SiteID\"");
            // With the fifth argument true, the export runs as new data. The subfolder keeps its
            // file apart from the one written above. Only SiteID is set, so the name is the ID 7
            // plus the default .prn.
            Assert.Equal(1, Program.Export(objHost, new CustomWINSFileExport(), Path.Combine(Folder, "new"), false, true, false));
            Assert.True(File.Exists(Path.Combine(Folder, "new", "7.prn")));
        }

        [Fact]
        public void CreatesFileNamesFromTheChosenParts()
        {
            // NewFunction puts this function on the site Site A and gives it a single reading.
            LoggingFunction objLoggingFunction = NewFunction("Flow D1a", LoggingFunctionEnum.Flow, DataUnitsEnum.Lps, ReadingsTypeEnum.Process, 900, new DateTime(2014, 3, 7), 1);
            DateTime dtFinish = new DateTime(2014, 3, 8);
            // The finish day, not the data start, gives the date part: ddmmyy renders it as
            // 080314. With the last argument true, the channel part reads Flow 1 rather than the
            // function name Flow D1a.
            Assert.Equal("Site A-ID1-Flow 1-080314.csv", AdvancedSetupForm.CreateFileName(dtFinish, objLoggingFunction, ALL, "ID1", "-", "ddmmyy", ".csv", true));
            // With the last argument false the function name is kept, and mmddyy gives 030814.
            Assert.Equal("Flow D1a_030814.prn", AdvancedSetupForm.CreateFileName(dtFinish, objLoggingFunction,
                CustomWINSSettings.FileFormatFlags.Channel | CustomWINSSettings.FileFormatFlags.Date, "ID1", "_", "mmddyy", ".prn", false));
            Assert.Equal("140308", AdvancedSetupForm.CreateFileName(dtFinish, objLoggingFunction, CustomWINSSettings.FileFormatFlags.Date, "", " ", "yymmdd", "", false));
            // week10 is not a date pattern and comes out unchanged as the date part.
            Assert.Equal("week10.prn", AdvancedSetupForm.CreateFileName(dtFinish, objLoggingFunction, CustomWINSSettings.FileFormatFlags.Date, "", " ", "week10", ".prn", false));
            // With no flags the name is only the extension. The site ID and date format go unused.
            Assert.Equal(".prn", AdvancedSetupForm.CreateFileName(dtFinish, objLoggingFunction, 0, "ID1", " ", "yymmdd", ".prn", false));
        }

        [Fact]
        public void SavesAndLoadsItsSettings()
        {
            CustomWINSSettings objSettings = new CustomWINSSettings();
            objSettings.FormatFlags = ALL;
            objSettings.DefaultExtension = ".csv";
            objSettings.FileNameSeparator = "_";
            objSettings.NoDataValue = "NaN";
            objSettings.NumberOfDays = 3;
            objSettings.DateFormat = "ddmmyy";
            objSettings.SiteIDLength = 8;
            objSettings.AlterChannel = true;
            XmlElement objElement = new XmlDocument().CreateElement("CustomWINS");
            objSettings.SaveSettings(objElement);

            CustomWINSSettings objLoaded = new CustomWINSSettings();
            objLoaded.LoadSettings(objElement);
            // Every saved property comes back equal after loading, in the order the setters above
            // ran.
            Assert.Equal(new object[] { ALL, ".csv", "_", "NaN", 3, "ddmmyy", 8, true }, new object[] { objLoaded.FormatFlags, objLoaded.DefaultExtension,
                objLoaded.FileNameSeparator, objLoaded.NoDataValue, objLoaded.NumberOfDays, objLoaded.DateFormat, objLoaded.SiteIDLength, objLoaded.AlterChannel });

            // A load from an element holding only numberOfDays changes that value and keeps the
            // extension loaded before. LoadSettings therefore leaves properties alone when their
            // attributes are absent.
            objElement.RemoveAllAttributes();
            objElement.SetAttribute("numberOfDays", "5");
            objLoaded.LoadSettings(objElement);
            Assert.Equal(5, objLoaded.NumberOfDays);
            Assert.Equal(".csv", objLoaded.DefaultExtension);
        }

        [Fact]
        public void MovesATimedExportsStartOnlyLater()
        {
            IPlugInFileFormat objFormat = new CustomWINSFileExport();
            PWObject objSelection = new PWObject(ObjectType.Root, "root", null);
            objSelection.SelectedDataEnd = new DateTime(2014, 3, 15);
            // The selection ends 15 March and the given date is 1 February, so the start is set to
            // 1 March, later than the given date.
            objFormat.CheckAutoExportDates(new DateTime(2014, 2, 1), objSelection);
            Assert.Equal(new DateTime(2014, 3, 1), objSelection.SelectedDataStart);
            objSelection.SelectedDataStart = new DateTime(2014, 3, 10);
            // A start already equal to the given date stays where it is.
            objFormat.CheckAutoExportDates(new DateTime(2014, 3, 10), objSelection);
            Assert.Equal(new DateTime(2014, 3, 10), objSelection.SelectedDataStart);
        }

        [Fact]
        public void OptionsDialogWritesTheSettingsOnOKOnly()
        {
            // An export with the fourth argument true opens this form, so the handler is queued
            // first. It runs on the first timer tick that finds the form visible.
            WhenShown<AdvancedSetupForm>(delegate(AdvancedSetupForm objForm)
            {
                Find<CheckBox>(objForm, "chkSiteID").Checked = true;
                Find<CheckBox>(objForm, "chkDate").Checked = true;
                Find<ComboBox>(objForm, "cboDate").SelectedItem = "ddmmyy";
                Find<ComboBox>(objForm, "cbpSeparator").Text = "_";
                // The preview uses a placeholder site name, IDXXX and D1a, with today's date. The
                // list item ddmmyy matches the .NET pattern ddMMyy.
                Assert.Equal("Site Name_IDXXX_D1a_" + DateTime.Now.ToString("ddMMyy") + ".prn", Find<Label>(objForm, "lblFilename").Text);
                Find<Button>(objForm, "btnClose").PerformClick();
            });
            Assert.Equal(1, Program.Export(SampleHost(), new CustomWINSFileExport(), Folder, true, false, false));
            // The real name has all four parts, so the site name and channel were already checked
            // before the handler set the other two.
            Assert.True(File.Exists(Path.Combine(Folder, "North Reservoir_12345_D1a_080314.prn")));

            // One format object is kept so its settings can be read after the cancelled dialog.
            CustomWINSFileExport objFormat = new CustomWINSFileExport();
            WhenShown<AdvancedSetupForm>(delegate(AdvancedSetupForm objForm)
            {
                Find<CheckBox>(objForm, "chkSiteName").Checked = false;
                Find<Button>(objForm, "btnCancel").PerformClick();
            });
            Program.Export(SampleHost(), objFormat, Folder, true, false, false);
            // Cancel after unchecking the site name leaves both the in-memory flags and the saved
            // config at all four parts.
            Assert.Equal(ALL, objFormat.CustomWINSSettings.FormatFlags);
            Assert.Contains("fileFormatFlags=\"SiteName, SiteID, Channel, Date\"", File.ReadAllText("HostConfig.xml"));

            // OK keeps a stored date format that the list lacks, and the days outside a timed export
            WriteSettings("fileFormatFlags=\"Date\" dateFormat=\"week10\" numberOfDays=\"3\"");
            WhenShown<AdvancedSetupForm>(delegate(AdvancedSetupForm objForm) { Find<Button>(objForm, "btnClose").PerformClick(); });
            Assert.Equal(1, Program.Export(SampleHost(), new CustomWINSFileExport(), Folder, true, false, false));
            // The name week10.prn shows that OK saved the stored week10 pattern even though the
            // date list lacks it.
            Assert.True(File.Exists(Path.Combine(Folder, "week10.prn")));
            Assert.Contains("numberOfDays=\"3\"", File.ReadAllText("HostConfig.xml"));
        }
    }
}
