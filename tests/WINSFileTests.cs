/*
 * Tests WINSFile, which reads and writes a text format made of quoted keyword lines followed by
 * rows of readings. The keyword lines are 'text' header items, one 'ch' line per channel and a
 * 'time' line. Files go into the TestBase folder, either through the Read helper or by a WriteFile
 * call that is then read back. The reading tests check how headers, the time line and readings
 * fill the file's properties and its ChannelData list, and that malformed input throws instead of
 * returning false. The writing tests build the file with FromLoggingFunction, pick output items
 * through Flags, and then compare the exact lines or read them back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

using PrimeWorks.CommonData;
using Xunit;

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// WINSFile as a library.
    /// </summary>
    public class WINSFileTests : TestBase
    {
        /// <summary>
        /// Start time for the generated readings. The written time line shows it as
        /// 07/03/2014,00:15, so dates in this format put the day first.
        /// </summary>
        private static readonly DateTime START = new DateTime(2014, 3, 7, 0, 15, 0);

        /// <summary>
        /// Writes the given lines to in.prn and reads them back, failing the test at once if
        /// ReadFile returns false. Later assertions can then assume a fully parsed file.
        /// </summary>
        private WINSFile Read(params string[] astrLines)
        {
            WINSFile objWINSFile = new WINSFile(null);
            Assert.True(objWINSFile.ReadFile(WriteFile("in.prn", astrLines)));
            return objWINSFile;
        }

        [Fact]
        public void WritesALoggingFunctionAndReadsItBack()
        {
            WINSFile objWINSFile = new WINSFile(null);
            // The 900 passed here comes back as a 15-minute DataInterval, so NewFunction takes the
            // interval in seconds.
            Assert.True(objWINSFile.FromLoggingFunction(NewFunction("Pressure", LoggingFunctionEnum.Pressure, DataUnitsEnum.Metres, ReadingsTypeEnum.Daily, 900, START, 45.2, 46, 44.8)));
            // Title, Site, ChannelDesc and TimeInfo are the items written. The read-back
            // assertions depend on the site, channel and time lines being present.
            objWINSFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;
            Assert.True(objWINSFile.WriteFile(Path.Combine(Folder, "out.prn")));

            WINSFile objRead = new WINSFile(null);
            Assert.True(objRead.ReadFile(Path.Combine(Folder, "out.prn")));
            // a second read replaces the first one's channels
            Assert.True(objRead.ReadFile(Path.Combine(Folder, "out.prn")));
            Assert.Equal("Site A", objRead.SiteName);
            Assert.Equal(START, objRead.ReadingsStart);
            Assert.Equal(TimeSpan.FromMinutes(15), objRead.DataInterval);
            ChannelData objChannel = (ChannelData)objRead.Channels[0];
            Assert.Equal(LoggingFunctionEnum.Pressure, objChannel.Type);
            Assert.Equal(DataUnitsEnum.Metres, objChannel.Units);
            // Readings are stored as boxed doubles, so the integer literal 46 is expected back as
            // 46.0.
            Assert.Equal(new object[] { 45.2, 46.0, 44.8 }, objChannel.DataReadings.ToArray());
        }

        /// <summary>
        /// A time line holds the keyword, a day-first date, a time, an interval count, a unit and
        /// the number of reading rows. Two-digit years map into 2000 onward. Seconds in the time
        /// are kept. The keyword can be double-quoted and upper case. Units convert, for example
        /// 2.0 'days' to 172800 seconds and 1 'hour' to 3600.
        /// </summary>
        [Theory]
        [InlineData("'time',07/03/14,06:30:15,1,'hour',1", 3600, 2014, 15)]
        [InlineData("\"TIME\",07/03/1999,06:30,2.0,'days',1", 172800, 1999, 0)]
        [InlineData("'time',07/03/2014,06:30,30,'sec',1", 30, 2014, 0)]
        public void ReadsTheTimeLineAndItsUnits(string strTimeLine, double dSeconds, int iYear, int iSecond)
        {
            // This is the smallest file that reads: a site header, one channel, a time line
            // declaring 1 row, and that one row.
            WINSFile objWINSFile = Read("'text','Site: X'", "'ch',1,'Flow','l/s'", strTimeLine, "1.5");
            Assert.Equal(TimeSpan.FromSeconds(dSeconds), objWINSFile.DataInterval);
            Assert.Equal(new DateTime(iYear, 3, 7, 6, 30, iSecond), objWINSFile.ReadingsStart);
        }

        /// <summary>
        /// An unknown interval unit and an impossible date such as 31/02 both count as bad start
        /// information. A declared count of 3 against 2 rows is a count mismatch. Two values per
        /// row for a single channel gives the wrong number of readings.
        /// </summary>
        [Theory]
        [InlineData("'time',07/03/2014,00:00,15,'fortnights',2", "1.5\n1.6", "Invalid data start information")]
        [InlineData("'time',31/02/2014,00:00,15,'min',2", "1.5\n1.6", "Invalid data start information")]
        [InlineData("'time',07/03/2014,00:00,15,'min',3", "1.5\n1.6", "Reading count mismatch")]
        [InlineData("'time',07/03/2014,00:00,15,'min',2", "1.5 2.5\n1.6 2.6", "Invalid number of readings")]
        public void RejectsABadFile(string strTimeLine, string strData, string strMessage)
        {
            // Splitting on newline turns the embedded newline in the data text into separate
            // reading rows.
            string[] astrLines = ("'text','Site: X'\n'ch',1,'Flow','l/s'\n" + strTimeLine + "\n" + strData).Split('\n');
            ImportWINSException objException = Assert.Throws<ImportWINSException>(() => new WINSFile(null).ReadFile(WriteFile("bad.prn", astrLines)));
            Assert.Contains(strMessage, objException.Message);
        }

        [Fact]
        public void RejectsAFileWithoutASiteOrAUnitTheHostKnows()
        {
            // Without a 'Site:' header the file is rejected as an import error. An unrecognised
            // channel unit instead raises LoggedDataException, a different exception type.
            Assert.Throws<ImportWINSException>(() => new WINSFile(null).ReadFile(WriteFile("nosite.prn", "'ch',1,'Flow','l/s'", "'time',07/03/2014,00:00,15,'min',1", "1.5")));
            Assert.Throws<LoggedDataException>(() => new WINSFile(null).ReadFile(WriteFile("units.prn", "'text','Site: X'", "'ch',1,'Flow','furlongs'", "'time',07/03/2014,00:00,15,'min',1", "1.5")));
        }

        [Fact]
        public void ReadsHeaderItemsIntoTheirChannels()
        {
            // A trailing digit on a header item such as Calibration1 or Minimum pressure2 ties it
            // to that channel number. Calibration lines hold a description and a value, and
            // totals, minimums and maximums carry their own units. The reading rows are separated
            // by differing runs of spaces.
            WINSFile objWINSFile = Read("'text','Title:Logger download'", "'text','Site: North'", "'text','Site No.: 12345'",
                "'text','Calibration1: Gain: 1.25'", "'text','Flow total1: 1234 cubic metres'", "'text','Minimum pressure2: 41.5 m'",
                "'text','Maximum pressure2: 48.25 bar'",
                "'ch',1,'Flow','l/s'", "'ch',2,'Pressure2','m'", "'time',07/03/2014,00:00,15,'min',3", "1.5  45.2", "1.6 45.1", "1.7   45.0");
            Assert.Equal("Logger download", objWINSFile.Title);
            Assert.Equal("North", objWINSFile.SiteName);
            Assert.Equal("12345", objWINSFile.SiteID);
            ChannelData objFlow = (ChannelData)objWINSFile.Channels[0];
            ChannelData objPressure = (ChannelData)objWINSFile.Channels[1];
            Assert.Equal(ChannelDataFlags.Total | ChannelDataFlags.Calibration, objFlow.Flags);
            Assert.Equal(1234, objFlow.Total);
            Assert.Equal(DataUnitsEnum.CubicMetres, objFlow.TotalUnits.DataUnitsEnum);
            Assert.Equal(1.25, objFlow.Calibration);
            Assert.Equal("Gain", objFlow.CalibrationDesc);
            // The channel label 'Pressure2' is stored with a space before the digit.
            Assert.Equal("Pressure 2", objPressure.Name);
            Assert.Equal(ChannelDataFlags.Minimum | ChannelDataFlags.Maximum, objPressure.Flags);
            Assert.Equal(41.5, objPressure.Min);
            Assert.Equal(DataUnitsEnum.Bar, objPressure.MaxUnits.DataUnitsEnum);
            Assert.Equal(new object[] { 45.2, 45.1, 45.0 }, objPressure.DataReadings.ToArray());

            // a negative value, and a calibration line with an odd number of parts
            objPressure = (ChannelData)Read("'text','Site: X'", "'text','Calibration1: Gain: 1.25: Offset'", "'text','Minimum pressure: -1.5 m'",
                "'ch',1,'Pressure','m'", "'time',07/03/2014,00:00,15,'min',1", "45.2").Channels[0];
            Assert.Equal(-1.5, objPressure.Min);
            Assert.Equal(1.25, objPressure.Calibration);
        }

        [Fact]
        public void WritesTheXiLogAndInfoWorksLayoutsSoTheyReadBack()
        {
            WINSFile objWINSFile = new WINSFile(null);
            objWINSFile.FromLoggingFunction(NewFunction("Pressure", LoggingFunctionEnum.Pressure, DataUnitsEnum.Metres, ReadingsTypeEnum.Daily, 900, START, 45.2, 46));
            ((ChannelData)objWINSFile.Channels[0]).Min = 41.5;
            ((ChannelData)objWINSFile.Channels[0]).MinUnits = new DataUnitsType(DataUnitsEnum.Metres);
            // XiLogHostFormat together with MinimumPressure adds a 'minimum pressure' text line.
            // Title is not set, so no title line is written.
            objWINSFile.Flags = WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo | WINSFileDataFlags.MinimumPressure | WINSFileDataFlags.XiLogHostFormat;
            // A German culture would print commas as decimal separators. The expected lines below
            // still use points, so the writer's number formatting does not follow the thread
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.True(objWINSFile.WriteFile(Path.Combine(Folder, "xilog.prn"), "", false, true));
            // The expected output writes the keyword in lower case, the unit as 'metres' in text
            // and 'm' on the channel line, values to six decimals, and the interval as 15.0 'min'.
            Assert.Equal(new string[] { "'text','Site: Site A'", "'text','minimum pressure: 41.500000 metres'", "'ch',1,'pressure','m'",
                "'time',07/03/2014,00:15,15.0,'min',2", "45.200000", "46.000000" }, Lines("xilog.prn"));

            // Flags without XiLogHostFormat, written with the third argument true, give a time
            // line with a two-digit year.
            objWINSFile.Flags = WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo | WINSFileDataFlags.MinimumPressure;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            Assert.True(objWINSFile.WriteFile(Path.Combine(Folder, "infoworks.prn"), "", true, true));
            // Index 3 is the time line, after the site, minimum pressure and channel lines.
            Assert.Equal("'time',07/03/14,00:15,15.0,'min',2", Lines("infoworks.prn")[3]);

            // Both layouts must parse back to the same start, reading count and minimum, even
            // though their year formats differ.
            foreach (string strFile in new string[] { "xilog.prn", "infoworks.prn" })
            {
                WINSFile objRead = new WINSFile(null);
                Assert.True(objRead.ReadFile(Path.Combine(Folder, strFile)));
                Assert.Equal(START, objRead.ReadingsStart);
                Assert.Equal(2, ((ChannelData)objRead.Channels[0]).DataReadings.Count);
                Assert.Equal(41.5, ((ChannelData)objRead.Channels[0]).Min);
            }
        }

        [Fact]
        public void TakesOnlyCurrentDailyAndMonthlyReadingsAndRatesCurrentOnes()
        {
            WINSFile objWINSFile = new WINSFile(null);
            // Instantaneous and maximum readings are refused with false rather than an exception,
            // while monthly ones are accepted.
            Assert.False(objWINSFile.FromLoggingFunction(NewFunction("Flow", LoggingFunctionEnum.Flow, DataUnitsEnum.Lps, ReadingsTypeEnum.rtInstantaneous, 900, START, 1)));
            Assert.False(objWINSFile.FromLoggingFunction(NewFunction("Flow", LoggingFunctionEnum.Flow, DataUnitsEnum.Lps, ReadingsTypeEnum.rtMaximum, 900, START, 1)));
            Assert.True(objWINSFile.FromLoggingFunction(NewFunction("Flow", LoggingFunctionEnum.Flow, DataUnitsEnum.Lps, ReadingsTypeEnum.Monthly, 900, START, 1)));

            // Current flow readings of 900 and 1800 at a 900-second interval are expected back as
            // 1.0 and 2.0 in M3day. The unit on the channel therefore differs from the Lps that
            // was passed in.
            Assert.True(objWINSFile.FromLoggingFunction(NewFunction("Flow", LoggingFunctionEnum.Flow, DataUnitsEnum.Lps, ReadingsTypeEnum.Current, 900, START, 900, 1800)));
            ChannelData objChannel = (ChannelData)objWINSFile.Channels[0];
            Assert.Equal(DataUnitsEnum.M3day, objChannel.Units);
            Assert.Equal(new object[] { 1.0, 2.0 }, objChannel.DataReadings.ToArray());
            Assert.Equal(1, objChannel.Number);

            objWINSFile.FromLoggingFunction(NewFunction("P2B", LoggingFunctionEnum.Pressure, DataUnitsEnum.Metres, ReadingsTypeEnum.Daily, 900, START, 1));
            // The channel number follows the function name: 'Flow' gets 1 and 'P2B' gets 7.
            Assert.Equal(7, ((ChannelData)objWINSFile.Channels[0]).Number);
        }
    }
}
