/*
 * Checks the SCX6 export and its options dialog. Files are named by site, channel and date, and
 * for a logger with a phone number, that number is written on the site line. Logger builds the XML
 * for a site's logger, holding one function of two 15-minute readings, in l/s for Flow and m
 * otherwise. The dialog is driven through WhenShown before an export with the fourth argument
 * true, and the flow units it picks are kept only on OK.
 */
using System.IO;
using System.Windows.Forms;

using Valmebex.WINSFormat.Example;
using Xunit;

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// The SCX6 export and its options dialog.
    /// </summary>
    public class SCX6Tests : TestBase
    {
        /// <summary>
        /// The readings type is passed through so a caller can mix Average with other types.
        /// </summary>
        private static string Logger(string strPhone, string strName, string strReadingsType)
        {
            return "<object type=\"Logger\" name=\"L\" phone=\"" + strPhone + "\"><object type=\"LoggingFunction\" name=\"" + strName + "\">"
                + Function(strName, strName == "Flow" ? "l/s" : "m", strReadingsType, 900, "2014-03-07T00:15:00", "1.5 2") + "</object></object>";
        }

        [Fact]
        public void ExportsAveragedReadingsWithTheLoggersPhoneNumberAsSite()
        {
            Assert.Equal(2, Program.Export(SampleHost(), new SCX6FileExport(), Folder, false, false, false));
            // The flow channel is written in m3, and the second sample file carries its site name
            // instead of a number.
            Assert.Equal(new string[] { "'text','Title:Water Industry Standard File'", "'text','Site: 07700900123'", "'ch',1,'flow','m3'",
                "'time',07/03/2014,00:15,15.0,'minutes',96", "1.35" }, new System.ArraySegment<string>(Lines("North Reservoir - Flow - 20140307.prn"), 0, 5));
            Assert.Equal("'text','Site: South Tower'", Lines("South Tower - Pressure - 20140307.prn")[1]);
        }

        [Fact]
        public void WritesThePhoneNumberInNationalFormAndOnlyAverageReadings()
        {
            Host objHost = HostOf("<object type=\"Site\" name=\"A\">" + Logger("447700900123", "Flow", "Average") + "</object>"
                + "<object type=\"Site\" name=\"B\">" + Logger("01234567890", "Pressure", "Average") + "</object>"
                + "<object type=\"Site\" name=\"C\">" + Logger("+447700900123", "Flow", "Current") + "</object>");
            // Site C's function is Current, not Average, so only A and B are written. A's leading
            // 44 becomes a 0, and B's number is already in national form and kept.
            Assert.Equal(2, Program.Export(objHost, new SCX6FileExport(), Folder, false, false, false));
            Assert.Equal("'text','Site: 07700900123'", Lines("A - Flow - 20140307.prn")[1]);
            Assert.Equal("'text','Site: 01234567890'", Lines("B - Pressure - 20140307.prn")[1]);

            // as new data, the phone number comes from the host's current object
            Assert.Equal(2, Program.Export(objHost, new SCX6FileExport(), Path.Combine(Folder, "new"), false, true, false));
            Assert.Equal("'text','Site: 07700900123'", File.ReadAllLines(Path.Combine(Folder, "new", "A - Flow - 20140307.prn"))[1]);
        }

        [Fact]
        public void OptionsDialogSetsTheFlowUnitsOnOKOnly()
        {
            WhenShown<SCX6AdvancedSetupForm>(delegate(SCX6AdvancedSetupForm objForm)
            {
                // Index 2 is l/h. The first flow value of 1.5 l/s times 3600 seconds gives the
                // 5400 written below.
                Find<ComboBox>(objForm, "cboFlowUnits").SelectedIndex = 2;
                Find<Button>(objForm, "btnClose").PerformClick();
            });
            SCX6FileExport objFormat = new SCX6FileExport();
            Program.Export(SampleHost(), objFormat, Folder, true, false, false);
            Assert.Equal(new string[] { "'ch',1,'flow','l/h'", "'time',07/03/2014,00:15,15.0,'minutes',96", "5400" },
                new System.ArraySegment<string>(Lines("North Reservoir - Flow - 20140307.prn"), 2, 3));

            // The same objFormat exports again after Cancel at index 4, and its flow units stay
            // l/h.
            WhenShown<SCX6AdvancedSetupForm>(delegate(SCX6AdvancedSetupForm objForm)
            {
                Find<ComboBox>(objForm, "cboFlowUnits").SelectedIndex = 4;
                Find<Button>(objForm, "btnCancel").PerformClick();
            });
            Program.Export(SampleHost(), objFormat, Folder, true, false, false);
            Assert.Equal("'ch',1,'flow','l/h'", Lines("North Reservoir - Flow - 20140307.prn")[2]);
        }
    }
}
