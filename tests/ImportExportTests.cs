/*
 * Checks WINS file import into a fresh database and the WINS and InfoWorks exports, along with
 * output-folder and new-data rules that several export formats share. Filed finds a site, then a
 * channel under it by description, and returns that channel's logged data. Readings walks that
 * data from its first reading to its last. Imports are checked through these two helpers; exports
 * are checked by reading the files written to Folder.
 */
using System;
using System.IO;

using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;
using Valmebex.WINSFormat.Example;
using Xunit;

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// WINS import, WINS export and InfoWorks export.
    /// </summary>
    public class ImportExportTests : TestBase
    {
        /// <summary>
        /// Returns null when no channel with that description lies under the site, so a caller can
        /// assert that a channel was not filed.
        /// </summary>
        private static LoggingFunction Filed(Host objHost, string strSite, string strDescription)
        {
            PWObject objSite = objHost.Database.FindObject(strSite, ObjectType.Site, null, false);
            PWObject objChannel = objHost.Database.FindObject(strDescription, ObjectType.Channel, objSite, false);
            return objChannel == null ? null : objHost.Database.GetLoggedData(objChannel);
        }

        /// <summary>
        /// Starts at DateTime.MinValue and steps up to DateTime.MaxValue, so every reading is
        /// collected whatever its time. Each call's result says whether dValue holds a reading.
        /// </summary>
        private static double[] Readings(LoggingFunction objLoggingFunction)
        {
            System.Collections.Generic.List<double> objValues = new System.Collections.Generic.List<double>();
            double dValue;
            DateTime dtTime;
            for (bool blnMore = objLoggingFunction.GetFirstReading(out dValue, out dtTime, DateTime.MinValue, true); blnMore;
                blnMore = objLoggingFunction.GetNextReading(out dValue, out dtTime, DateTime.MaxValue))
                objValues.Add(dValue);
            return objValues.ToArray();
        }

        [Fact]
        public void ImportsTheGoodFilesAndReportsTheBadOne()
        {
            Host objHost = new Host(new DataBase());
            // The time line promises 3 readings but only one value follows.
            string strBad = WriteFile("bad.prn", "'text','Site: East'", "'ch',1,'Flow','l/s'", "'time',07/03/2014,00:00,15,'min',3", "1.5");
            // Import returns 1 because only the sample file succeeds. The bad file's message goes
            // to standard error, prefixed with its file name.
            string strErrors = StandardError(delegate { Assert.Equal(1, Program.Import(objHost, new string[] { strBad, Sample("sample.prn") })); });
            Assert.Contains("bad.prn - Reading count mismatch", strErrors);
            LoggingFunction objPressure = Filed(objHost, "North Reservoir", "Pressure");
            // The sample's pressure is filed as instantaneous, in metres, with 96 readings. Its
            // maximum gets a separate Pressure (Maximum) channel, whose first reading is 48.
            Assert.Equal(ReadingsTypeEnum.rtInstantaneous, objPressure.ReadingsType.ReadingsTypeEnum);
            Assert.Equal(DataUnitsEnum.Metres, objPressure.DataUnits.DataUnitsEnum);
            Assert.Equal(96, Readings(objPressure).Length);
            Assert.Equal(48, Readings(Filed(objHost, "North Reservoir", "Pressure (Maximum)"))[0]);
            // Nothing from the failed file is kept, not even its site.
            Assert.Null(objHost.Database.FindObject("East", ObjectType.Site, null, false));
        }

        [Fact]
        public void ShiftsTheFirstReadingAndFilesMaximumMinimumAndTotalFunctions()
        {
            Host objHost = new Host(new DataBase());
            // An XiLog title line with a flow total header, and two hourly readings starting at
            // 06:00.
            Program.Import(objHost, new string[] { WriteFile("xilog.prn", "'text','Title:XiLog download'", "'text','Site: West'",
                "'text','flow total: 1234 cubic metres'", "'ch',1,'Flow','l/s'", "'time',07/03/2014,06:00,1,'hour',2", "1.5", "1.6") });
            LoggingFunction objFlow = Filed(objHost, "West", "Flow");
            // The first reading, at 06:00 in the file, is filed at 07:00.
            Assert.Equal(new DateTime(2014, 3, 7, 7, 0, 0), objFlow.DataStart);
            // The total line becomes a PartialTotal function holding the single value 1234. It
            // starts at midnight of the data's day and has a one-day interval.
            LoggingFunction objTotal = Filed(objHost, "West", "Flow (PartialTotal)");
            Assert.Equal(new DateTime(2014, 3, 7), objTotal.DataStart);
            Assert.Equal(TimeSpan.FromDays(1), objTotal.DataInterval);
            Assert.Equal(new double[] { 1234 }, Readings(objTotal));

            // outside an XiLog file a total fails the file, after its channel's own readings
            Assert.Equal(0, Program.Import(objHost, new string[] { WriteFile("total.prn", "'text','Site: South'",
                "'text','Flow total: 9 cubic metres'", "'ch',1,'Flow','l/s'", "'ch',2,'Pressure','m'",
                "'time',07/03/2014,06:00,1,'hour',2", "1.5 45", "1.6 46") }));
            // The first channel's readings stay filed despite the failure, but the second channel
            // is never filed.
            Assert.NotNull(Filed(objHost, "South", "Flow"));
            Assert.Null(Filed(objHost, "South", "Pressure"));

            Program.Import(objHost, new string[] { WriteFile("max.prn", "'text','Site: North'", "'text','Maximum pressure: 48 m'",
                "'ch',1,'Pressure','m'", "'time',07/03/2014,06:00,1,'hour',2", "45", "46") });
            // A maximum line gives a function that starts at the same shifted 07:00. Its interval
            // is two hours, the span of the file's two hourly readings.
            LoggingFunction objMaximum = Filed(objHost, "North", "Pressure (Maximum)");
            Assert.Equal(new DateTime(2014, 3, 7, 7, 0, 0), objMaximum.DataStart);
            Assert.Equal(TimeSpan.FromHours(2), objMaximum.DataInterval);
        }

        [Fact]
        public void ExportsLoggerChannelsToWINSFiles()
        {
            // One file per logger channel in the sample, named by the site name, a spaced dash and
            // the channel.
            Assert.Equal(2, Program.Export(SampleHost(), new WINSFileExport(), Folder, false, false, false));
            string[] astrLines = Lines("North Reservoir - Flow.prn");
            // Flow is written with a lowercase name and m3/d units. Its header starts at 00:00,
            // while the Custom WINS header for the same data starts at 00:15.
            Assert.Equal(new string[] { "'text','Title:Water Industry Standard File'", "'text','Site: North Reservoir'", "'ch',1,'flow','m3/d'",
                "'time',07/03/2014,00:00,15.0,'minutes',96", "1.5" }, new ArraySegment<string>(astrLines, 0, 5));
            // The daily pressure readings give a one-day interval and seven readings.
            Assert.Equal("'time',28/02/2014,00:00,1.0,'day',7", Lines("North Reservoir - Pressure.prn")[3]);
        }

        [Fact]
        public void ExportsLoggerChannelsToInfoWorksFiles()
        {
            Assert.Equal(2, Program.Export(SampleHost(), new InfoWorksFormat(), Folder, false, false, false));
            // InfoWorks writes a two-digit year, the unit min and a 00:15 start.
            Assert.Equal("'time',07/03/14,00:15,15.0,'min',96", Lines("North Reservoir - Flow.prn")[3]);
        }

        [Fact]
        public void KeepsEachFileInTheOutputFolderWhenASiteNameHoldsASlash()
        {
            // The sample database is copied with the site renamed to hold a slash. Each format
            // writes to its own subfolder, and the slash must become an underscore in the file
            // name.
            string strDatabase = WriteFile("slash.xml", File.ReadAllText(Sample("sample-database.xml")).Replace("North Reservoir", "North/East"));
            foreach (IPlugInFileFormat objFormat in new IPlugInFileFormat[] { new WINSFileExport(), new InfoWorksFormat(), new CustomWINSFileExport(), new SCX6FileExport() })
            {
                string strFolder = Path.Combine(Folder, objFormat.FormatID);
                Program.Export(new Host(DataBase.Load(strDatabase)), objFormat, strFolder, false, false, false);
                Assert.NotEmpty(Directory.GetFiles(strFolder, "North_East *"));
            }
        }

        [Fact]
        public void ExportsNewDataAndOnlyCurrentDailyAndMonthlyReadings()
        {
            // A monthly flow function and an instantaneous pressure function on one site.
            Host objHost = HostOf("<object type=\"Site\" name=\"S\"><object type=\"LoggerChannel\" name=\"Flow\">"
                + Function("Flow", "l/s", "Monthly", 3600, "2014-03-01T00:00:00", "10 20") + "</object><object type=\"LoggerChannel\" name=\"Level\">"
                + Function("Pressure", "m", "rtInstantaneous", 900, "2014-03-01T00:00:00", "1 2") + "</object></object>");
            foreach (IPlugInFileFormat objFormat in new IPlugInFileFormat[] { new WINSFileExport(), new InfoWorksFormat() })
            {
                string strFolder = Path.Combine(Folder, objFormat.FormatID);
                // As new data, both formats write only the monthly Flow file and skip the
                // instantaneous Level channel.
                Assert.Equal(1, Program.Export(objHost, objFormat, strFolder, false, true, false));
                Assert.Equal(new string[] { Path.Combine(strFolder, "S - Flow.prn") }, Directory.GetFiles(strFolder));
            }
            // A normal WINS export of the same host also writes one file.
            Assert.Equal(1, Program.Export(objHost, new WINSFileExport(), Folder, false, false, false));
        }
    }
}
