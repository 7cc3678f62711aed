// Stand-in for the host application's library PrimeWorks.CommonData: the logged-data types that the
// plug-in reads and writes. It is not the host's code; it holds only the members the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace PrimeWorks.CommonData
{
    /// <summary>
    /// Kinds of logging function.
    /// </summary>
    public enum LoggingFunctionEnum
    {
        None,
        Flow,
        Pressure,
        Speed
    }

    /// <summary>
    /// Units that readings are held in.
    /// </summary>
    public enum DataUnitsEnum
    {
        None,
        Lps,
        Lph,
        M3h,
        M3day,
        CubicMetres,
        Metres,
        Bar,
        MetresPerSecond,
        duMCal,
        duMJoules,
        duItems,
        duMilliVolts,
        duVolts,
        duAmps,
        duMilliAmps,
        duCelcius,
        duFahrenheit,
        duBytes,
        duNone
    }

    /// <summary>
    /// What the readings of a logging function stand for. Process readings are Current ones and
    /// Average readings Daily ones: WINSFile.FromLoggingFunction writes only Current, Daily and
    /// Monthly readings, and the Custom WINS and SCX6 formats hand it Process and Average ones.
    /// </summary>
    public enum ReadingsTypeEnum
    {
        Current,
        Daily,
        Monthly,
        rtInstantaneous,
        rtPower,
        rtMaximum,
        rtMinimum,
        rtPartialTotal,
        Process = Current,
        Average = Daily
    }

    /// <summary>
    /// Raised when logged data or its description can't be understood.
    /// </summary>
    public class LoggedDataException : ApplicationException
    {
        public LoggedDataException(string strMessage) : base(strMessage) { }
    }

    /// <summary>
    /// An event received from a logger.
    /// </summary>
    public class EventData
    {
    }

    /// <summary>
    /// Culture-independent number and date formats.
    /// </summary>
    public class LanguageConversion
    {
        /// <summary>
        /// '.' decimals; a copy the caller may change.
        /// </summary>
        public NumberFormatInfo NumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

        /// <summary>
        /// General date "dd/MM/yyyy HH:mm:ss".
        /// </summary>
        public DateTimeFormatInfo DateTimeFormat = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();

        public LanguageConversion()
        {
            DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            DateTimeFormat.LongTimePattern = "HH:mm:ss";
        }
    }

    /// <summary>
    /// A logging function type and its text.
    /// </summary>
    public class LoggingFunctionType
    {
        private LoggingFunctionEnum m_eType;

        public LoggingFunctionType(LoggingFunctionEnum eType)
        {
            m_eType = eType;
        }

        public static implicit operator LoggingFunctionEnum(LoggingFunctionType objType)
        {
            return objType.m_eType;
        }

        public static explicit operator LoggingFunctionType(LoggingFunctionEnum eType)
        {
            return new LoggingFunctionType(eType);
        }

        /// <summary>
        /// Reads a type text such as "flow" or "Pressure2": the type whose name the text starts with.
        /// </summary>
        public static LoggingFunctionType Parse(string strText)
        {
            foreach (LoggingFunctionEnum eType in Enum.GetValues(typeof(LoggingFunctionEnum)))
            {
                if (eType != LoggingFunctionEnum.None && strText.Trim().StartsWith(eType.ToString(), StringComparison.OrdinalIgnoreCase))
                    return new LoggingFunctionType(eType);
            }
            throw new LoggedDataException("Unknown logging function type '" + strText + "'.");
        }

        /// <summary>
        /// The type's text; the stand-in has English text only, whatever blnEnglish asks.
        /// </summary>
        public string ToString(bool blnEnglish)
        {
            return m_eType.ToString();
        }

        public override string ToString()
        {
            return ToString(true);
        }
    }

    /// <summary>
    /// A readings type.
    /// </summary>
    public class ReadingsType
    {
        private ReadingsTypeEnum m_eReadingsType;

        public ReadingsType(ReadingsTypeEnum eReadingsType)
        {
            m_eReadingsType = eReadingsType;
        }

        public ReadingsTypeEnum ReadingsTypeEnum
        {
            get { return m_eReadingsType; }
        }

        public static implicit operator ReadingsTypeEnum(ReadingsType objReadingsType)
        {
            return objReadingsType.m_eReadingsType;
        }

        public static explicit operator ReadingsType(ReadingsTypeEnum eReadingsType)
        {
            return new ReadingsType(eReadingsType);
        }

        public override string ToString()
        {
            string strText = m_eReadingsType.ToString();
            return strText.StartsWith("rt") ? strText.Substring(2) : strText;
        }
    }

    /// <summary>
    /// Units with their abbreviation and description, and the conversion between flow units.
    /// </summary>
    public class DataUnitsType
    {
        // abbreviation, description and, for flows, litres per second in one unit (0 for a volume per reading interval)
        private static readonly Dictionary<DataUnitsEnum, object[]> m_objUnits = new Dictionary<DataUnitsEnum, object[]>
        {
            { DataUnitsEnum.None, new object[] { "", "" } },
            { DataUnitsEnum.Lps, new object[] { "l/s", "litres per second", 1.0 } },
            { DataUnitsEnum.Lph, new object[] { "l/h", "litres per hour", 1.0 / 3600 } },
            { DataUnitsEnum.M3h, new object[] { "m3/h", "cubic metres per hour", 1000.0 / 3600 } },
            { DataUnitsEnum.M3day, new object[] { "m3/d", "cubic metres per day", 1000.0 / 86400 } },
            { DataUnitsEnum.CubicMetres, new object[] { "m3", "cubic metres", 0.0 } },
            { DataUnitsEnum.Metres, new object[] { "m", "metres" } },
            { DataUnitsEnum.Bar, new object[] { "bar", "bar" } },
            { DataUnitsEnum.MetresPerSecond, new object[] { "m/s", "metres per second" } },
            { DataUnitsEnum.duMCal, new object[] { "MCal", "megacalories" } },
            { DataUnitsEnum.duMJoules, new object[] { "MJ", "megajoules" } },
            { DataUnitsEnum.duItems, new object[] { "items", "items" } },
            { DataUnitsEnum.duMilliVolts, new object[] { "mV", "millivolts" } },
            { DataUnitsEnum.duVolts, new object[] { "V", "volts" } },
            { DataUnitsEnum.duAmps, new object[] { "A", "amps" } },
            { DataUnitsEnum.duMilliAmps, new object[] { "mA", "milliamps" } },
            { DataUnitsEnum.duCelcius, new object[] { "degC", "degrees Celsius" } },
            { DataUnitsEnum.duFahrenheit, new object[] { "degF", "degrees Fahrenheit" } },
            { DataUnitsEnum.duBytes, new object[] { "bytes", "bytes" } },
            { DataUnitsEnum.duNone, new object[] { "none", "no units" } }
        };

        private DataUnitsEnum m_eUnits;

        public DataUnitsType() : this(DataUnitsEnum.None)
        {
        }

        public DataUnitsType(DataUnitsEnum eUnits)
        {
            m_eUnits = eUnits;
        }

        public DataUnitsEnum DataUnitsEnum
        {
            get { return m_eUnits; }
        }

        public string Description
        {
            get { return (string)m_objUnits[m_eUnits][1]; }
        }

        public static implicit operator DataUnitsEnum(DataUnitsType objUnits)
        {
            return objUnits.m_eUnits;
        }

        public static explicit operator DataUnitsType(DataUnitsEnum eUnits)
        {
            return new DataUnitsType(eUnits);
        }

        /// <summary>
        /// The abbreviation when blnAbbreviated, else the description.
        /// </summary>
        public string ToString(bool blnAbbreviated)
        {
            return blnAbbreviated ? (string)m_objUnits[m_eUnits][0] : Description;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public static DataUnitsType Parse(string strText)
        {
            return Parse(strText, false);
        }

        /// <summary>
        /// Reads an abbreviation or a description, ignoring case; on a speed channel "m" means m/s.
        /// </summary>
        public static DataUnitsType Parse(string strText, bool blnSpeed)
        {
            string strUnits = strText.Trim();
            foreach (KeyValuePair<DataUnitsEnum, object[]> objUnits in m_objUnits)
            {
                if (string.Equals(strUnits, (string)objUnits.Value[0], StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strUnits, (string)objUnits.Value[1], StringComparison.OrdinalIgnoreCase))
                {
                    if (blnSpeed && objUnits.Key == DataUnitsEnum.Metres)
                        return new DataUnitsType(DataUnitsEnum.MetresPerSecond);
                    return new DataUnitsType(objUnits.Key);
                }
            }
            throw new LoggedDataException("Unknown data units '" + strText + "'.");
        }

        /// <summary>
        /// Converts a reading between units; flows also to and from cubic metres per reading interval.
        /// </summary>
        public static double Convert(double dValue, DataUnitsEnum eFrom, DataUnitsEnum eTo, TimeSpan tsInterval)
        {
            if (eFrom == eTo || LoggingFunction.IsNoValueReading(dValue))
                return dValue;
            if (m_objUnits[eFrom].Length < 3 || m_objUnits[eTo].Length < 3)
                throw new LoggedDataException("Can't convert " + eFrom + " into " + eTo + ".");
            // litres per second in one cubic metre per reading interval
            double dPerInterval = 1000 / tsInterval.TotalSeconds;
            double dFromLps = (double)m_objUnits[eFrom][2];
            double dToLps = (double)m_objUnits[eTo][2];
            return dValue * (dFromLps == 0 ? dPerInterval : dFromLps) / (dToLps == 0 ? dPerInterval : dToLps);
        }
    }

    /// <summary>
    /// The readings of one logger channel, held in time order.
    /// </summary>
    public class LoggingFunction
    {
        /// <summary>
        /// The no-data reading.
        /// </summary>
        public const double NO_VALUE = -9999.0;

        private static ResourceManager resourceManager = new ResourceManager("PrimeWorks.CommonData.Language", typeof(LoggingFunction).Assembly);

        private SortedList<DateTime, double> m_objReadings = new SortedList<DateTime, double>();
        private int m_iReading;
        private DataUnitsEnum m_eReadingUnits;

        public string Name = "";
        public string SiteName = "";
        public LoggingFunctionType Type = new LoggingFunctionType(LoggingFunctionEnum.None);
        public DataUnitsType DataUnits = new DataUnitsType();
        public ReadingsType ReadingsType = new ReadingsType(ReadingsTypeEnum.Current);
        public TimeSpan DataInterval = TimeSpan.Zero;

        /// <summary>
        /// Time of the first reading.
        /// </summary>
        public DateTime DataStart
        {
            get { return m_objReadings.Count > 0 ? m_objReadings.Keys[0] : DateTime.MinValue; }
        }

        /// <summary>
        /// Time of the last reading.
        /// </summary>
        public DateTime DataFinish
        {
            get { return m_objReadings.Count > 0 ? m_objReadings.Keys[m_objReadings.Count - 1] : DateTime.MinValue; }
        }

        /// <summary>
        /// The name, with the readings type for the maximum, minimum and total functions of a channel.
        /// </summary>
        public string FullDescription
        {
            get
            {
                ReadingsTypeEnum eReadingsType = ReadingsType;
                if (eReadingsType == ReadingsTypeEnum.rtMaximum || eReadingsType == ReadingsTypeEnum.rtMinimum || eReadingsType == ReadingsTypeEnum.rtPartialTotal)
                    return Name + " (" + ReadingsType + ")";
                return Name;
            }
        }

        public static bool IsNoValueReading(double dValue)
        {
            return dValue == NO_VALUE;
        }

        /// <summary>
        /// Stores value k at dtStart + k x DataInterval, converted from eUnits into DataUnits.
        /// </summary>
        public void AddLoggedDataBlock(DateTime dtStart, ArrayList arValues, DataUnitsType objUnits)
        {
            for (int i = 0; i < arValues.Count; i++)
            {
                m_objReadings[dtStart.AddTicks(DataInterval.Ticks * i)] = DataUnitsType.Convert(System.Convert.ToDouble(arValues[i]), objUnits, DataUnits, DataInterval);
            }
        }

        /// <summary>
        /// The first reading at or after dtFrom; false when there is none. No-value readings are
        /// skipped unless blnIncludeNoValues.
        /// </summary>
        public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtFrom, bool blnIncludeNoValues)
        {
            return GetFirstReading(out dValue, out dtTime, dtFrom, DataUnits, blnIncludeNoValues, true);
        }

        /// <summary>
        /// As GetFirstReading, converted into eUnits, as are the readings GetNextReading gives after
        /// it. The last flag is the host's; the stand-in does not use it.
        /// </summary>
        public bool GetFirstReading(out double dValue, out DateTime dtTime, DateTime dtFrom, DataUnitsEnum eUnits, bool blnIncludeNoValues, bool blnUnused)
        {
            m_eReadingUnits = eUnits;
            m_iReading = 0;
            while (m_iReading < m_objReadings.Count && (m_objReadings.Keys[m_iReading] < dtFrom
                || (!blnIncludeNoValues && IsNoValueReading(m_objReadings.Values[m_iReading]))))
                m_iReading++;
            dtTime = dtFrom;
            return GetReading(out dValue, ref dtTime, DateTime.MaxValue);
        }

        /// <summary>
        /// The reading after the last one given, up to dtUntil; false when there is none.
        /// </summary>
        public bool GetNextReading(out double dValue, out DateTime dtTime, DateTime dtUntil)
        {
            m_iReading++;
            dtTime = dtUntil;
            return GetReading(out dValue, ref dtTime, dtUntil);
        }

        private bool GetReading(out double dValue, ref DateTime dtTime, DateTime dtUntil)
        {
            dValue = NO_VALUE;
            if (m_iReading >= m_objReadings.Count || m_objReadings.Keys[m_iReading] > dtUntil)
                return false;
            dtTime = m_objReadings.Keys[m_iReading];
            dValue = DataUnitsType.Convert(m_objReadings.Values[m_iReading], DataUnits, m_eReadingUnits, DataInterval);
            return true;
        }

        /// <summary>
        /// The interval as a number of its largest whole unit: 900 s gives 15 (minutes).
        /// </summary>
        public static double GetMostAppropriateTimeUnits(TimeSpan tsInterval)
        {
            return tsInterval.TotalSeconds / GetTimeUnit(tsInterval);
        }

        public static string GetMostAppropriateTimeUnitsDesc(TimeSpan tsInterval)
        {
            return GetMostAppropriateTimeUnitsDesc(tsInterval, false);
        }

        /// <summary>
        /// The unit text that goes with GetMostAppropriateTimeUnits, e.g. "minutes".
        /// </summary>
        public static string GetMostAppropriateTimeUnitsDesc(TimeSpan tsInterval, bool blnAbbreviated)
        {
            int iUnit = GetTimeUnit(tsInterval);
            string strUnit = iUnit == 86400 ? "srDay" : iUnit == 3600 ? "srHour" : iUnit == 60 ? "srMinute" : "srSecond";
            if (blnAbbreviated && iUnit < 3600)
                return resourceManager.GetString(strUnit + "Abr");
            return resourceManager.GetString(tsInterval.TotalSeconds == iUnit ? strUnit : strUnit + "s");
        }

        private static int GetTimeUnit(TimeSpan tsInterval)
        {
            foreach (int iUnit in new int[] { 86400, 3600, 60 })
            {
                if (tsInterval.TotalSeconds >= iUnit && tsInterval.TotalSeconds % iUnit == 0)
                    return iUnit;
            }
            return 1;
        }
    }
}
