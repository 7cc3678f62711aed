/*
 * Declares bit flags that pick which parts of channel and file data a WINS file carries, plus a
 * callback type that receives a site ID by reference along with its logging function.
 */
using System;
using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{
    [Flags]
    public enum ChannelDataFlags : int
    {
        Calibration = 0x0001,
        Minimum = 0x0002,
        Maximum = 0x0004,
        Total = 0x0008
    }

    public delegate void GetSiteID(ref string siteID, LoggingFunction lf);

    [Flags]
    public enum WINSFileDataFlags : int
    {
        None = 0x0000,
        Title = 0x0001,
        Site = 0x0002,
        Notes = 0x0004,
        MinimumPressure = 0x0008,
        MaximumPressure = 0x0010,
        FlowTotal = 0x0020,
        Calibration = 0x0040,
        ChannelDesc = 0x0080,
        TimeInfo = 0x0100,
        SiteNo = 0x0200,
        XiLogHostFormat = 0x0400
    }
}
