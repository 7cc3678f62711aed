/*
 * Reads and writes a text logger format: header lines start with 'TEXT', 'CH' or 'TIME' (single-
 * or double-quoted, in any case), and the lines after the 'TIME' line hold one row of
 * space-separated readings each. ReadFile sends each header line to ParseHeaderInfo,
 * ParseChannelDescription or ParseTimeInfo, then passes every later line to AddDataItem. Numbered
 * header values (flow totals, pressures, calibrations) collect in index-padded lists, which
 * AddHeaderItemsToChannels attaches to channels by position; CheckMinimumRequirements then decides
 * validity. FromLoggingFunction instead builds one channel from a LoggingFunction, and WriteFile
 * emits the header lines selected by Flags followed by the first channel's readings. Flags,
 * Channels, m_strFileName, iLineNum and m_blnMultipleWins are shared state across these calls.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Threading;

using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;

namespace Valmebex.WINSFormat
{
	/// <summary>
	/// Holds one data set, either parsed by ReadFile or built by FromLoggingFunction, ready for
	/// WriteFile.
	/// </summary>
	public class WINSFile
	{
		public const string DEFAULT_EXTENSION = "prn";

        /// <summary>
        /// Compared against an upper-cased copy of each trimmed line, so lower-case prefixes such
        /// as 'text' also match. ReadFile cuts header text at this constant's length, which also
        /// drops the opening quote of the value.
        /// </summary>
        private const string WFP_TEXT			= "'TEXT','";
        private const string WFP_CHANNEL	= "'CH',";
        private const string WFP_TIME        = "'TIME',";

        /// <summary>
        /// The TEXT variant has no trailing comma or quote, but ReadFile still cuts at WFP_TEXT's 8
        /// characters, which span "TEXT"," in a double-quoted line as well.
        /// </summary>
        private const string WFP_TEXT_EXT    = "\"TEXT\"";
        private const string WFP_CHANNEL_EXT = "\"CH\",";
        private const string WFP_TIME_EXT    = "\"TIME\",";

        // header items found in TS500 WINS files
        private const string TSC_SITE_NAME_EXT= "SITE NAME:";
        private const string TSC_LOCATION_EXT = "LOCATION:";
        private const string TSC_SITE_NO_EXT  = "SITE NO.:";
        private const string TSC_SITE 	      = "SITE:";
        /// <summary>
        /// This is a bare prefix, so it must be tested after "SITE NAME:" and "SITE NO.:", which
        /// both start with it; ParseHeaderInfo keeps that order.
        /// </summary>
        private const string TSC_SITE_NO      = "SITE N";
        private const string TSC_NOTE         = "NOTE:";
        private const string TSC_TITLE        = "TITLE:";
        /// <summary>
        /// The numbered keys below can carry one digit right after the text, such as "FLOW TOTAL2",
        /// which GrowArray reads as the channel position.
        /// </summary>
        private const string TSC_FLOW_TOTAL   = "FLOW TOTAL";
        private const string TSC_CALIBRATION  = "CALIBRATION";
        private const string TSC_MIN_PRESSURE = "MINIMUM PRESSURE";
        private const string TSC_MAX_PRESSURE = "MAXIMUM PRESSURE";

        /// <summary>
        /// Supplies the default title text used by FromLoggingFunction and WriteFile.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Valmebex.WINSFormat.Language", System.Reflection.Assembly.GetExecutingAssembly());
        
        /// <summary>
        /// Pairs a header number with the text that followed it. Totals and pressures keep their
        /// units text here, and calibrations keep their label. AddHeaderItemsToChannels copies both
        /// parts onto the matching channel.
        /// </summary>
        private class ValueInfo
        {
            public readonly double Value;
            public readonly string Description = "";

            public ValueInfo(double dValue, string strDescription)
            {
                Value			= dValue;
                Description		= strDescription;
            }
        }

		// to hold the title portion of the header
		public string Title = "";
		
		public string SiteName   = "";

		public string SiteID     = "";

        public string NoDataValue = LoggingFunction.NO_VALUE.ToString("F2");

        // any notes out of the file
        public string Notes = "";
		
		/// <summary>
		/// Holds DateTime(0) until set; ParseTimeInfo overwrites it, and FromLoggingFunction sets
		/// it through ReadingsStart.
		/// </summary>
		private DateTime m_dtReadingsStart = new DateTime(0);
        public DateTime ReadingsStart
        {
            get
            {
                return m_dtReadingsStart;
            }
            set
            {
                m_dtReadingsStart = value;
            }
        }

		/// <summary>
		/// The interval unit text from the 'TIME' line with its first and last characters (the
		/// quotes) removed, for example 'minutes' becomes minutes.
		/// </summary>
		public string DataIntervalUnits = "";

        // when set, this will change the output channel type textual description
        // to lower case
        public bool ForceLowerCaseChannelType = true;

		/// <summary>
		/// Interval between readings, built in ParseTimeInfo by converting the value and unit to
		/// seconds.
		/// </summary>
		public TimeSpan DataInterval  = TimeSpan.FromSeconds(0);

		// an array of ChannelData objects - information for each channel type encountered
		public ArrayList Channels = new ArrayList();

		// an array of strings for all other header items
		public ArrayList OtherItems = new ArrayList();

        // auto number channels?
        public bool AutoNumberChannels = true;

        /// <summary>
        /// Set by ReadFile before parsing. It prefixes every exception message, and
        /// ParseChannelDescription searches it for " A1", " D2" and similar tags.
        /// </summary>
        private string m_strFileName  = "";

        /// <summary>
        /// Supplies the localised day, hour, minute and second words that ParseTimeInfo accepts
        /// alongside the English unit prefixes.
        /// </summary>
        private Valmebex.Utilities.ResourceManagerEx objCommonDataResourceManager = new Valmebex.Utilities.ResourceManagerEx("PrimeWorks.CommonData.Language", System.Reflection.Assembly.GetAssembly(typeof(LoggingFunction)));

        /// <summary>
        /// Written by WriteFile as the type column of the 'ch' line; FromLoggingFunction sets it
        /// from the logging function's type.
        /// </summary>
        private string m_strChannelType = "";

        public string ChannelType
        {
            get
            {
                return m_strChannelType;
            }
            set
            {
                m_strChannelType = value;
            }
        }

        /// <summary>
        /// Bit set of the header parts found or to be written. ReadFile resets it to None and the
        /// parse methods OR bits in. CheckMinimumRequirements needs Site, ChannelDesc and TimeInfo.
        /// WriteFile writes each header line only when its bit is set, and XiLogHostFormat switches
        /// its number and date style.
        /// </summary>
        public WINSFileDataFlags Flags;

		// text encoding to use when loading and saving files
		public Encoding TextEncoding { get; set; }

        /// <summary>
        /// Count of lines read so far, blank lines included; used only in exception messages.
        /// </summary>
        private int iLineNum;

        /// <summary>
        /// Cleared at the start of ReadFile and set by GrowArray when any numbered header key is
        /// above 1. When set, it changes how calibration lines and data rows are split.
        /// </summary>
        private bool m_blnMultipleWins;

		#region private methods

        /// <summary>
        /// Receives the header text after the 'TEXT',' prefix, so each value still ends with its
        /// closing quote, and every Substring drops that last character. For example, "Site:
        /// North'" gives SiteName "North". Keys are matched on an upper-cased copy, but values keep
        /// their original case. The first matching key wins, and unmatched lines go to OtherItems.
        /// A line consisting only of a key makes the Substring length negative, and ReadFile
        /// reports that as invalid header info.
        /// </summary>
        private void ParseHeaderInfo(string strLine, ref ArrayList arFlowTotals, ref ArrayList arMinPressures, ref ArrayList arMaxPressures, ref ArrayList arCalibrations)
        {
            string	strUpper  = strLine.ToUpper();

            if (strUpper.StartsWith(TSC_SITE))
            {
                Flags |= WINSFileDataFlags.Site;
                SiteName = strLine.Substring(TSC_SITE.Length, strLine.Length-TSC_SITE.Length-1).TrimStart();
            }
            else if (strUpper.StartsWith(TSC_SITE_NAME_EXT))
            {
                Flags |= WINSFileDataFlags.Site;
                SiteName = strLine.Substring(TSC_SITE_NAME_EXT.Length, strLine.Length-TSC_SITE_NAME_EXT.Length-1).Trim();
            }
            else if (strUpper.StartsWith(TSC_LOCATION_EXT))
            {
                Flags |= WINSFileDataFlags.Site;
                SiteName = strLine.Substring(TSC_LOCATION_EXT.Length, strLine.Length-TSC_LOCATION_EXT.Length-1).Trim();
            }
            else if (strUpper.StartsWith(TSC_SITE_NO_EXT))
            {
                Flags |= WINSFileDataFlags.SiteNo;
                SiteID = strLine.Substring(TSC_SITE_NO_EXT.Length, strLine.Length-TSC_SITE_NO_EXT.Length-1).Trim();
            }
            else if (strUpper.StartsWith(TSC_SITE_NO))
            {
                Flags |= WINSFileDataFlags.SiteNo;
                SiteID = strLine.Substring(TSC_SITE_NO.Length, strLine.Length-TSC_SITE_NO.Length-1).TrimStart();
            }
            else if (strUpper.StartsWith(TSC_NOTE))
            {
                Flags |= WINSFileDataFlags.Notes;
                Notes = strLine.Substring(TSC_NOTE.Length, strLine.Length-TSC_NOTE.Length-1).TrimStart();
            }
            else if (strUpper.StartsWith(TSC_TITLE))
            {
                Flags |= WINSFileDataFlags.Title;
                Title = strLine.Substring(TSC_TITLE.Length, strLine.Length-TSC_TITLE.Length-1).TrimStart();
            }
            else if (strUpper.StartsWith(TSC_FLOW_TOTAL))
            {				
                double	dNumber;
                string	strDesc;

                // After GrowArray strips everything up to the first colon, "Flow total1: 123.4
                // m3'" leaves "123.4 m3'", which SplitNumberAndDesc turns into 123.4 and "m3".
                GrowArray(ref arFlowTotals, ref strLine, TSC_FLOW_TOTAL);
                
                SplitNumberAndDesc(strLine, out dNumber, out strDesc);
                arFlowTotals.Add(new ValueInfo(dNumber, strDesc));
            }
            else if (strUpper.StartsWith(TSC_CALIBRATION))
            {
                string[]	words;
                int			i;

                // For example, "Calibration1: Gain: 1.5'" leaves "Gain: 1.5'" after GrowArray,
                // which splits into "Gain" and " 1.5'"; the loop below then stores the value 1.5
                // with the label "Gain".
                GrowArray(ref arCalibrations, ref strLine, TSC_CALIBRATION);

                words = strLine.Split(':');

                // if is multi win, split efter cal
                if (m_blnMultipleWins)
                {
                    // In multi-WINS files the value and the following description share one colon
                    // segment. SplitMultiArray splits them, so the pairing of description and value
                    // still works at odd and even indices.
                    SplitMultiArray(ref words);
                }

                // Calibration pairs alternate as description:value, so odd indices hold values and
                // index i-1 holds the description. With an odd count the last description has no
                // value and is skipped.
                for (i = 1; i < words.Length; i += 2)
                {
                    // Remove the trailing '
                    if (words[i].Length > 0 && words[i][words[i].Length-1] == '\'')
                    {
                        // Only the final value still carries the closing quote of the header line,
                        // but every value is checked.
                        words[i] = words[i].Substring(0, words[i].Length-1);
                    }

                    // If NaN
                    if (words[i].ToUpper().IndexOf("NAN") >= 0)
                    {
                        // Any value containing NaN in any case is replaced by the no-data text, so
                        // the conversion below yields the no-data number.
                        words[i] = NoDataValue;
                    }

                    arCalibrations.Add(new ValueInfo(Convert.ToDouble(words[i].Trim()), words[i-1].Trim()));
                }
            }
            else if (strUpper.StartsWith(TSC_MIN_PRESSURE))
            {
                double	dNumber;
                string	strDesc;

                GrowArray(ref arMinPressures, ref strLine, TSC_MIN_PRESSURE);
                
                SplitNumberAndDesc(strLine, out dNumber, out strDesc);
                arMinPressures.Add(new ValueInfo(dNumber, strDesc));
            }
            else if (strUpper.StartsWith(TSC_MAX_PRESSURE))
            {
                double	dNumber;
                string	strDesc;

                GrowArray(ref arMaxPressures, ref strLine, TSC_MAX_PRESSURE);

                SplitNumberAndDesc(strLine, out dNumber, out strDesc);
                arMaxPressures.Add(new ValueInfo(dNumber, strDesc));
            }
            else
            {
                OtherItems.Add(strLine);
            }
        }

		/// <summary>
		/// Parses a line such as 'CH',1,'Flow','l/s'. The column number must convert to a byte (0
		/// to 255), but its value is not kept. The name and the type both come from the third field
		/// with its quotes cut off, and the type is parsed from the raw field, so the suffix
		/// changes to Name below do not affect it. Units come from the fourth field.
		/// LoggedDataException passes through unchanged; any other failure, including a missing
		/// field, becomes an ImportWINSException with the line number.
		/// </summary>
		private void ParseChannelDescription(string strLine)
		{
			string[] 			words;
			ChannelData			objChannel;
			string				strTitleNumber	= "";

			words = strLine.Split(','); 
			
			try 
			{
				objChannel = new ChannelData();
                
				// The column number
				System.Convert.ToByte(words[1].Trim()); 

				// The channel name					
				
				objChannel.Name = words[2].Trim().Substring(1,words[2].Trim().Length-2);

                // if not multiwins get the number from main file name
                strTitleNumber = "";
                // IndexOf greater than 0 means the tag must follow some other text in the path,
                // not start it. The 2 tags are tested first, so a name containing both " A2" and "
                // A1" gets "2".
                if (m_strFileName.IndexOf(" A2") > 0 || m_strFileName.IndexOf(" D2") > 0)
                {
                    strTitleNumber = "2";
                }
                else if (m_strFileName.IndexOf(" A1") > 0 || m_strFileName.IndexOf(" D1") > 0)
                {
                    strTitleNumber = "1";
                }

                // Example: name "Flow1" in a file named "North A2.prn" loses its last digit and
                // becomes "Flow 2".
                if (strTitleNumber.Length > 0)
                {
                   if (Char.IsDigit(objChannel.Name[objChannel.Name.Length - 1]))
                        objChannel.Name = objChannel.Name.Substring(0, objChannel.Name.Length - 1);

                    objChannel.Name = objChannel.Name + " " + strTitleNumber;
                }

                // TSM fix
                if (objChannel.Name.Length > 2)
                {
                    // Separates a final digit from the text before it, so "Flow2" becomes "Flow
                    // 2". Names of two characters or fewer are left alone.
                    if (char.IsDigit(objChannel.Name[(objChannel.Name.Length - 1)]) && (objChannel.Name[objChannel.Name.Length - 2]) != ' ')
                        objChannel.Name = objChannel.Name.Insert(objChannel.Name.Length - 1, " ");
                }
				// The 'type'					
				objChannel.Type = LoggingFunctionType.Parse(words[2].Trim().Substring(1,words[2].Trim().Length-2));
				// The 'units'
				objChannel.Units = DataUnitsType.Parse(words[3].Trim().Substring(1,words[3].Trim().Length-2), (objChannel.Type == LoggingFunctionEnum.Speed));

                // Channel order here is the column order AddDataItem relies on, and the position
                // order AddHeaderItemsToChannels relies on.
                Channels.Add(objChannel);

                Flags |= WINSFileDataFlags.ChannelDesc;
			}
			catch (LoggedDataException dEx)
			{
				throw dEx;
			}
			catch (Exception ex)
			{
				throw new ImportWINSException(m_strFileName + " - Insufficient information in channel description WINS file on line " + iLineNum.ToString() + ".", ex);
			}
		}

		/// <summary>
		/// Parses a line of the form 'TIME',dd/mm/yy,hh:mm[:ss],interval,'units',count. For
		/// example, "'TIME',15/03/24,08:30,15,'minutes',96" gives a start of 15 March 2024 08:30,
		/// DataInterval 900 s and 96 expected readings. On success it sets bDataSection and
		/// bValidFile, which switches ReadFile to data rows. Inner failures are wrapped once as a
		/// start date or time error, and the outer catch wraps the result again as invalid data
		/// start information.
		/// </summary>
		private void ParseTimeInfo(string strLine, ref int iNumDataReadings, ref bool bDataSection, ref bool bValidFile)
		{
			string[] 	words;
			bool		bStartDataValid	= false;
            		
			words = strLine.Split(','); 
			
			try 
			{
                // Fixed placeholder start, kept if the date fails to parse.
                m_dtReadingsStart	= new DateTime(1900, 1, 1);

				bStartDataValid = false;
				// Extract the start date
				try
				{
					String[] words2 = words[1].Split('/');

					// The date is read day-first, then month, then year.
					int	iDay	= System.Convert.ToInt32(words2[0]);
					int iMonth	= System.Convert.ToInt32(words2[1]);
					// Two-digit years are handled on the next lines; the month and day ranges are
					// checked by the DateTime constructor, which throws for out-of-range values.
					int iYear	= System.Convert.ToInt32(words2[2]);
                    // Two-digit years are taken as 20xx, so "/24" becomes 2024.
                    if (iYear < 100)
                        iYear += 2000;

                    m_dtReadingsStart = new DateTime(iYear, iMonth, iDay);

					// Extract the start time
					try
					{
						String[] words3 = words[2].Split(':');

                        m_dtReadingsStart = m_dtReadingsStart.AddHours(System.Convert.ToInt32(words3[0]));
						m_dtReadingsStart = m_dtReadingsStart.AddMinutes(System.Convert.ToInt32(words3[1]));
						if (words3.Length > 2) // seconds included?
						{ 
                            m_dtReadingsStart = m_dtReadingsStart.AddSeconds(System.Convert.ToInt32(words3[2]));
						}
						bStartDataValid = true;
					}
					catch (Exception ex)
					{
						throw new ImportWINSException(m_strFileName + " - Invalid start time in WINS file on line " + iLineNum.ToString() + ".", ex);
					}
				}
				catch (Exception ex)
				{
					throw new ImportWINSException(m_strFileName + " - Invalid start date in WINS file on line " + iLineNum.ToString() + ".", ex);
				}

				// Extract the data interval				
				if (bStartDataValid) 
				{
					// Field 4 must be quoted, since its first and last characters are removed
					// without checking them.
					DataIntervalUnits =  words[4].Trim().Substring(1,words[4].Trim().Length-2);

                    // Uses the en-GB culture set by ReadFile, so "0.5" parses as one half.
                    double dInterval = System.Convert.ToDouble(words[3]);
					string strUnits = DataIntervalUnits.ToUpper();

                    // Units match by English prefix (DAY, HOUR, MIN, MSEC or MILLISEC, SEC) or by
                    // exact upper-cased localised words. For example, 'Hours' with interval 2
                    // gives 7200 s. Unknown units throw, and the outer catch wraps that.
                    if ((strUnits.StartsWith("DAY") || strUnits == objCommonDataResourceManager.GetString("srDay").ToUpper()) || strUnits == objCommonDataResourceManager.GetString("srDays").ToUpper())
                        dInterval = dInterval * 24 * 3600; 
                    else if ((strUnits.StartsWith("HOUR") || strUnits == objCommonDataResourceManager.GetString("srHour").ToUpper()) || strUnits == objCommonDataResourceManager.GetString("srHours").ToUpper())
                        dInterval = dInterval * 3600;
                    else if ((strUnits.StartsWith("MIN") || strUnits == objCommonDataResourceManager.GetString("srMinute").ToUpper()) || (strUnits == objCommonDataResourceManager.GetString("srMinutes").ToUpper()) || strUnits == objCommonDataResourceManager.GetString("srMinuteAbr").ToUpper())
                        dInterval = dInterval * 60;
                    else if (strUnits.StartsWith("MSEC") || strUnits.StartsWith("MILLISEC"))
                        dInterval /= 1000;
					else if ((strUnits.StartsWith("SEC") || strUnits == objCommonDataResourceManager.GetString("srSecond").ToUpper()) || (strUnits == objCommonDataResourceManager.GetString("srSeconds").ToUpper()) || strUnits == objCommonDataResourceManager.GetString("srSecondAbr").ToUpper())
						dInterval = dInterval * 1;
					else
						throw new ImportWINSException(m_strFileName + " - Unrecognised data interval on line " + iLineNum.ToString() + ".");
									
					DataInterval = TimeSpan.FromSeconds(dInterval);										
					// The declared reading count, which CheckMinimumRequirements later compares
					// with the number of rows actually stored for the first channel.
					iNumDataReadings = System.Convert.ToInt32(words[5]);
										
					Flags |= WINSFileDataFlags.TimeInfo;

					// From here on, ReadFile passes every non-blank line to AddDataItem and no
					// longer checks header prefixes.
					bDataSection = true;

					bValidFile = true;
				}
			}
			catch (Exception ex)
			{
				throw new ImportWINSException(m_strFileName + " - Invalid data start information in WINS file on line " + iLineNum.ToString() + ".", ex);
			}
		}

		/// <summary>
		/// Adds one row, one value per channel in Channels order. Outside multi-WINS mode, values
		/// must be separated by exactly one space, because each extra space gives an empty entry
		/// that counts toward the column total.
		/// </summary>
		private void AddDataItem(string strLine, ref bool bValidFile)
		{																
			bValidFile = true;

			string[] 	strArrDataValues;
			strArrDataValues = strLine.Split(' ');

            // Remove double spaces from data readings
            if (m_blnMultipleWins)
            {
                int i;
                int iCount = 0;
                int iMove = 0;
                for (i = 0; i < strArrDataValues.Length; i++)
                {
                    // Counts non-empty pieces first so the re-split array can be sized exactly.
                    if (strArrDataValues[i] != "")
                    {
                        iCount++;
                    }
                }
                // Copies non-empty pieces in order and removes commas from each. For example,
                // "1,234.5  20.1" becomes "1234.5" and "20.1".
                string[]	strReSplit = new string[iCount];
                for (i = 0; i < strReSplit.Length; i++)
                {
                    while (strArrDataValues[i + iMove] == "")
                    {
                        iMove++;
                    }
                    strReSplit[i] = strArrDataValues[i + iMove];
                    strReSplit[i] = strReSplit[i].Replace(",", "");
                }
                strArrDataValues = strReSplit;
            }

            // The column count must equal the channel count; value i is added to channel i.
            if (strArrDataValues.Length == this.Channels.Count)
			{
				for (int i = 0 ; i < Channels.Count; i++)
				{
					((ChannelData)Channels[i]).DataReadings.Add(System.Convert.ToDouble(strArrDataValues[i]));
				}
				
				return;
			}

			// The flag is cleared only just before the throw, so ReadFile's loop stops if the
			// exception is caught further up.
			bValidFile = false;

			throw new ImportWINSException(m_strFileName + " - Invalid number of readings in WINS file on line " + iLineNum.ToString() + ".");
		}

        /// <summary>
        /// List index i pairs with the i-th channel, which matches the header key number minus 1.
        /// Totals apply only to Flow channels, minimum and maximum only to Pressure channels, and
        /// calibrations to any channel, while i advances for every channel. With channels [Flow,
        /// Pressure], "Minimum pressure2" reaches the Pressure channel, and "Minimum pressure1" is
        /// ignored because channel 0 is Flow. Null padding slots and missing indices leave the
        /// channel untouched.
        /// </summary>
        private void AddHeaderItemsToChannels(ArrayList arFlowTotals, ArrayList arMinPressures, ArrayList arMaxPressures, ArrayList arCalibrations)
        {
            int i=0;

            foreach (ChannelData objChannel in Channels)
			{
				if (objChannel.Type == LoggingFunctionEnum.Flow && i < arFlowTotals.Count && arFlowTotals[i] != null)
				{
					objChannel.Flags |= ChannelDataFlags.Total;
					objChannel.Total = ((ValueInfo)arFlowTotals[i]).Value;
					objChannel.TotalUnits = DataUnitsType.Parse(((ValueInfo)arFlowTotals[i]).Description);
				}
				
				if (objChannel.Type == LoggingFunctionEnum.Pressure && i < arMinPressures.Count && arMinPressures[i] != null)
				{
					objChannel.Flags |= ChannelDataFlags.Minimum;
					objChannel.Min = ((ValueInfo)arMinPressures[i]).Value;
					objChannel.MinUnits = DataUnitsType.Parse(((ValueInfo)arMinPressures[i]).Description);
				}

				if (objChannel.Type == LoggingFunctionEnum.Pressure && i < arMaxPressures.Count && arMaxPressures[i] != null)
				{
					objChannel.Flags |= ChannelDataFlags.Maximum;
					objChannel.Max = ((ValueInfo)arMaxPressures[i]).Value;
					objChannel.MaxUnits = DataUnitsType.Parse(((ValueInfo)arMaxPressures[i]).Description);
				}
											
				if (i < arCalibrations.Count && arCalibrations[i] != null)
				{
					objChannel.Flags |= ChannelDataFlags.Calibration;
					objChannel.Calibration = ((ValueInfo)arCalibrations[i]).Value;
					objChannel.CalibrationDesc = ((ValueInfo)arCalibrations[i]).Description;
				}


				i++;
			}
        }

        /// <summary>
        /// Reads the single digit directly after the key, so "FLOW TOTAL3" gives 3, and no digit
        /// gives 1; with "CALIBRATION12" only the 1 is read. An index above 1 turns on multi-WINS
        /// mode. A repeated or lower index does not overwrite an earlier entry; the caller's Add
        /// just appends after it.
        /// </summary>
        private void GrowArray(ref ArrayList arValues, ref string strValue, string strPreFix)
        {
            int	iExtensionNo = 1;

            // The digit is tested by position only, so the key's case in strValue does not matter.
            if (strValue.Length > strPreFix.Length && char.IsDigit(strValue[strPreFix.Length]))
            {
                iExtensionNo = Convert.ToInt32(Convert.ToString(strValue[strPreFix.Length]));
            }

            if (iExtensionNo > 1)
            {
                m_blnMultipleWins = true;
            }
            // Pads with nulls so that the next Add lands at index n-1. AddHeaderItemsToChannels
            // skips the null entries, so a skipped slot gives its channel no value.
            while (arValues.Count < iExtensionNo - 1)
            {
                arValues.Add(null);
            }

            // remove value prefix
            int iTemp = strValue.IndexOf(":");
            // Drops everything up to and including the first colon, so "Flow total3: 12 m3'"
            // becomes "12 m3'". With an empty list, two nulls are added first and the caller's Add
            // lands at index 2.
            if (iTemp >= 0)
                strValue = strValue.Substring(iTemp + 1, strValue.Length - iTemp - 1).Trim();
        }

		/// <summary>
		/// Does nothing when bValidFile is already false, which happens when no 'TIME' line was
		/// found, so ReadFile then returns false without an exception. Otherwise it either confirms
		/// the file or throws. The count check uses only the first channel, because AddDataItem
		/// fills every channel with each row.
		/// </summary>
		private void CheckMinimumRequirements(int iNumDataReadings, ref bool bValidFile)
		{
			if (bValidFile)
			{
				bValidFile = false;

				// For example, a 'TIME' count of 96 needs exactly 96 data rows.
				if ((Channels.Count >= 1) && (iNumDataReadings == ((ChannelData)Channels[0]).DataReadings.Count))
				{
					// check enough info to create evolog
					WINSFileDataFlags eRequired = WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;
					if ((Flags & eRequired) == eRequired)
					{
						bValidFile = true;

						return;
					}
					
					throw new ImportWINSException(m_strFileName + " - Insufficient information to import WINS file.");
				}

				throw new ImportWINSException(m_strFileName + " - Reading count mismatch.");
			}
		}

        /// <summary>
        /// Finds the first digit or '-', extends through digits, '.' and '-', then skips one
        /// separator character and takes the rest as the description. Example: "123.4 m3'" gives
        /// the number 123.4 and the description "m3". Neither scan looks at the last character, so
        /// for "12'" the quote never joins the number, and the description is empty.
        /// </summary>
        private void SplitNumberAndDesc(string strValue, out double dValue, out string strDesc)
        {            
            int i;
            // get the number
            for (i = 0; i < strValue.Length - 1; i++)
            {
                if (Char.IsDigit(strValue[i]) || strValue[i] == '-')
                    break;
            }

            int iNumberDigits;
            // For "123.4 m3'", this stops at index 5 (the space), so the number is the substring
            // at 0 with length 5.
            for (iNumberDigits = i + 1; iNumberDigits < strValue.Length - 1; iNumberDigits++)
            {
                if (!Char.IsDigit(strValue[iNumberDigits]) && strValue[iNumberDigits] != '.' && strValue[iNumberDigits] != '-')
                    break;
            }

            // get the desc            
            dValue = Convert.ToDouble(strValue.Substring(i, iNumberDigits - i));
            // Steps over the separator that ended the number.
            iNumberDigits++;

            if (iNumberDigits < strValue.Length)
            {
                strDesc = strValue.Substring(iNumberDigits, strValue.Length - iNumberDigits).Trim();
            }
            else
            {
                strDesc = "";
            }

            // strip trailing '
            if (strDesc.Length > 0 && strDesc[strDesc.Length - 1] == '\'')
                strDesc = strDesc.Substring(0, strDesc.Length - 1);
                
        }

        /// <summary>
        /// In multi-WINS calibration lines, one segment holds a value and the next label. For
        /// example, "Gain: 1.5 Offset: 0.2'" splits into "Gain", " 1.5 Offset" and " 0.2'", and
        /// becomes "Gain", "1.50", "Offset", " 0.2'". This reads only the first three entries, and
        /// the value is rounded to two decimals.
        /// </summary>
        private void SplitMultiArray(ref string[] strSplit)
        {
            string[] strArrNew = new string[strSplit.Length + 1];
            string strDesc = "";
            double dNum = 0;
            SplitNumberAndDesc(strSplit[1], out dNum, out strDesc);

            strArrNew[0] = strSplit[0];
            // Formatted under the thread culture, which is en-GB during ReadFile, so the
            // conversion back in ParseHeaderInfo accepts it.
            strArrNew[1] = dNum.ToString("F2");
            strArrNew[2] = strDesc;
            strArrNew[3] = strSplit[2];

            strSplit = strArrNew;
        }

		#endregion
		
		#region public methods

        /// <summary>
        /// Swaps each character that a file name can't hold, such as a path separator, for '_',
        /// so that a site name or channel description keeps the file in its folder.
        /// </summary>
        public static string ValidFileName(string strName)
        {
            return string.Join("_", strName.Split(Path.GetInvalidFileNameChars()));
        }

		/// <summary>
		/// A null encoding falls back to Encoding.Default. ReadFile replaces TextEncoding with the
		/// reader's encoding, and WriteFile uses whatever is set.
		/// </summary>
		public WINSFile(Encoding textEncoding)
		{
			if (textEncoding == null)
				TextEncoding = Encoding.Default;
			else
				TextEncoding = textEncoding;
		}

		/// <summary>
		/// Exports the function's whole stored range as channel 1.
		/// </summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction)
		{
			return FromLoggingFunction(objLoggingFunction, objLoggingFunction.DataStart, objLoggingFunction.DataFinish);
		}

		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd)
		{
			return FromLoggingFunction(objLoggingFunction, dtStart, dtEnd, 1);
		}

		/// <summary>
		/// DataUnitsEnum.None keeps the logging function's own units.
		/// </summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd, int iChannelNumber)
		{
			return FromLoggingFunction(objLoggingFunction, dtStart, dtEnd, iChannelNumber, DataUnitsEnum.None);
		}

		/// <summary>
		/// Replaces the title, site, notes, interval and channels with one channel built from the
		/// logging function, between dtStart and dtEnd. Only Current, Daily and Monthly readings
		/// are accepted; other types return false with nothing changed. Flags is not touched, so
		/// the caller chooses which header lines WriteFile writes. Returns true only when at least
		/// one reading was collected.
		/// </summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd, int iChannelNumber, DataUnitsEnum eDataUnits)
		{
			// convert W.I. Std logging function to WINS data TEXT file format

			bool				bNoErrors				= true;
			bool				bConvertLPSToLPDForRate	= false;
            PrimeWorks.CommonData.ReadingsTypeEnum eReadingsType;

            eReadingsType = objLoggingFunction.ReadingsType.ReadingsTypeEnum;
            if (eReadingsType != PrimeWorks.CommonData.ReadingsTypeEnum.Current && eReadingsType != PrimeWorks.CommonData.ReadingsTypeEnum.Daily && eReadingsType != PrimeWorks.CommonData.ReadingsTypeEnum.Monthly)
            {
                return false;
            }

			// destroy any existing data and reset to factory defaults
			//
			this.Title				= resourceManager.GetString("srWaterIndustryStandardFile");
			this.SiteName			= objLoggingFunction.SiteName;
			this.Notes				= "";
			this.DataIntervalUnits	= LoggingFunction.GetMostAppropriateTimeUnitsDesc(objLoggingFunction.DataInterval);
			this.DataInterval		= objLoggingFunction.DataInterval;
			this.Channels.Clear();

			// create the channel data to use
			ChannelData	objChannel 	= new ChannelData();
			
			objChannel.Name 		= objLoggingFunction.Name;
			objChannel.Type 		= objLoggingFunction.Type;
			// Passes true when the current culture name starts with "EN".
			this.m_strChannelType	= objLoggingFunction.Type.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToUpper().StartsWith("EN"));
			objChannel.Units 		= (eDataUnits == DataUnitsEnum.None) ? objLoggingFunction.DataUnits : eDataUnits;
			//
			// check for flow rate stored as Litres/sec - must convert to M3/DAY for WINS conversion
			//
			if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Current)
			{
				// Current readings are fetched without the unit argument and divided by the
				// interval in seconds below. For example, 450 over a 900 s interval is stored as
				// 0.5.
				bConvertLPSToLPDForRate = true;
				
				if (objChannel.Units == DataUnitsEnum.Lps)
				{
					objChannel.Units = DataUnitsEnum.M3day;
				}
				else if (objChannel.Units == DataUnitsEnum.Lph)
				{
					objChannel.Units = DataUnitsEnum.M3h;
				}
			}

			// -1 maps to 1. Numbers of 1 or less, including 0, also go through the naming rules
			// below.
			objChannel.Number	= (iChannelNumber == -1) ? 1 : iChannelNumber;

            // Pressure channels start at 3. A final 'A' adds nothing, a final 'B' adds 1, and a
            // '2' just before that letter (or as the last character) adds 3. For example,
            // "Pressure 2B" gives 3 + 1 + 3 = 7, and "Flow 2A" with the default 1 gives 4.
            if (iChannelNumber <= 1)
			{
				if (objChannel.Type == LoggingFunctionEnum.Pressure)
				{
					objChannel.Number = 3;
				}

                int iIndex = objChannel.Name.Length - 1;
                string strUpperChannelName = objChannel.Name.ToUpper();
                if (strUpperChannelName.EndsWith("A"))
                {
                    iIndex--;
                }
                else if (strUpperChannelName.EndsWith("B"))
                {
                    objChannel.Number++;
                    iIndex--;
                }

                // iIndex points at the last character, or at the one before a final A or B.
                if (strUpperChannelName[iIndex] == '2')
                {
                    objChannel.Number += 3;
                }
			}


			// add all the data
			//
			objChannel.DataReadings.Clear();

            double  dValue;
            DateTime dtStamp;
			// The Current-type call omits the target units, so the raw values are scaled in the
			// loop below. The other call requests values in objChannel.Units.
			bool	bMoreReadings = (bConvertLPSToLPDForRate ? objLoggingFunction.GetFirstReading(out dValue, out dtStamp, dtStart, true) : objLoggingFunction.GetFirstReading(out dValue, out dtStamp, dtStart, objChannel.Units, true, true));

            // The start comes from the first reading actually returned, not from dtStart.
            ReadingsStart		= dtStamp;
			
			while (bMoreReadings) 
			{
				if (bConvertLPSToLPDForRate)
				{
					objChannel.DataReadings.Add(((dValue)/objLoggingFunction.DataInterval.TotalSeconds));
				}
				else
				{
					objChannel.DataReadings.Add(dValue);
				}

				// Readings continue until the function reports none left before dtEnd.
				bMoreReadings = objLoggingFunction.GetNextReading(out dValue, out dtStamp, dtEnd);
			}

			this.Channels.Add(objChannel);

			if (this.Channels.Count > 0)
			{
				// A channel has just been added, so the result depends only on whether any reading
				// was collected.
				bNoErrors = (((ChannelData)this.Channels[0]).DataReadings.Count > 0);
			}

			return bNoErrors;
		}

        /// <summary>
        /// Shows the wait cursor and switches the thread to en-GB so dates parse day-first and
        /// numbers use '.'. Returns false only when no 'TIME' line was seen; every other problem
        /// throws an ImportWINSException or a LoggedDataException.
        /// </summary>
        public bool ReadFile(string strFilename)
		{
            bool				bValidFile		= false;

            m_blnMultipleWins = false;

            System.Windows.Forms.Cursor cursorOld = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // we need to temporarily change the thread culture to read numbers etc.
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

			StreamReader	objStreamReader	= null;

			try
			{
                // The original culture is restored in the finally block whatever happens.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                // open text file
                objStreamReader = new StreamReader(strFilename);

				// get the encoding used and save it for re-storing the file again later
				TextEncoding = objStreamReader.CurrentEncoding;


				bool				bDataSection	= false;
				string				strCurrentLine;

				// Set before any parsing, because exception messages and the " A1"/" D2" tag
				// search both use it.
				m_strFileName = strFilename;

				iLineNum			= 0;
				// Clears Flags, channels and other items so nothing carries over from an earlier
				// read; the value lists are local to this call.
				Flags				= WINSFileDataFlags.None;
				Channels.Clear();
				OtherItems.Clear();

				int					iNumDataReadings= 0;

				ArrayList			arFlowTotals	= new ArrayList();
				ArrayList			arMinPressures	= new ArrayList();
				ArrayList			arMaxPressures	= new ArrayList();
				ArrayList			arCalibrations	= new ArrayList();

				// Before the data section, the loop runs to the end of the file; inside it, the
				// loop continues only while bValidFile stays true.
				while ((strCurrentLine = objStreamReader.ReadLine()) != null && (!bDataSection || bValidFile))
				{
					iLineNum++;

					// Trimming lets indented lines still match the prefixes; blank lines still
					// advance iLineNum.
					strCurrentLine = strCurrentLine.Trim();

					if (strCurrentLine != "")
					{
						if (bDataSection)
						{
							AddDataItem(strCurrentLine, ref bValidFile);
						}
						else
						{
							try
							{
								string strUpperLine = strCurrentLine.ToUpper();
								// Header lines may come before or after the 'CH' lines, as long as
								// they come before the 'TIME' line, since everything after that is
								// read as data.
								if (strUpperLine.StartsWith(WFP_CHANNEL) || strUpperLine.StartsWith(WFP_CHANNEL_EXT))
								{
									ParseChannelDescription(strCurrentLine);
								}
								else if (strUpperLine.StartsWith(WFP_TIME) || strUpperLine.StartsWith(WFP_TIME_EXT))
								{
									ParseTimeInfo(strCurrentLine, ref iNumDataReadings, ref bDataSection, ref bValidFile);
								}
								else if (strUpperLine.StartsWith(WFP_TEXT) || strUpperLine.StartsWith(WFP_TEXT_EXT))
								{
									// For "'text','Site: North'", this passes "Site: North'". The
									// closing quote is removed inside ParseHeaderInfo.
									ParseHeaderInfo(strCurrentLine.TrimStart().Substring(WFP_TEXT.Length, strCurrentLine.Length-WFP_TEXT.Length), ref arFlowTotals, ref arMinPressures, ref arMaxPressures, ref arCalibrations);								
								}
								else
								{
									// Unrecognised header lines are kept in OtherItems.
									OtherItems.Add(strCurrentLine);
								}
							}
							catch (ImportWINSException ex)
							{
								// Messages that already carry the file name and line pass through;
								// only other exceptions are wrapped with the line number.
								throw ex;
							}
							catch (LoggedDataException ex)
							{
								throw ex;
							}
							catch (Exception ex)
							{
								throw new ImportWINSException(m_strFileName + " - Invalid header info in WINS file on line " + iLineNum.ToString() + ".", ex);
							}
						}
					}
				}
				
				// Runs after the loop because the value lists and the channel list are only
				// complete then.
				AddHeaderItemsToChannels(arFlowTotals, arMinPressures, arMaxPressures, arCalibrations);

				// check to make sure we have enough to do the conversion
				CheckMinimumRequirements(iNumDataReadings, ref bValidFile);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
                // Restores the caller's culture and closes the reader on both success and failure.
                Thread.CurrentThread.CurrentCulture = currentCulture;
                if (objStreamReader != null)
                {
                    objStreamReader.Close();
                }
			}


			System.Windows.Forms.Cursor.Current = cursorOld;
			return bValidFile;
		}

        /// <summary>
        /// An empty number format writes readings with double's general format in the current
        /// culture.
        /// </summary>
        public bool WriteFile(string a_strFilename)
        {
            return WriteFile(a_strFilename, "", false, false);
        }

        public bool WriteFile(string a_strFilename, string a_strNumberFormat)
        {
            return WriteFile(a_strFilename, a_strNumberFormat, false, false);
        }

        /// <summary>
        /// Returns false without creating a file when no channel has readings. Only the first
        /// channel is written, with header lines in a fixed order, each gated by Flags. Any
        /// exception during writing is swallowed and returns false, and a partly written file is
        /// left in place. Xilog-hosted output uses LanguageConversion formats; the other paths use
        /// the current culture.
        /// </summary>
        public bool WriteFile(string a_strFilename, string a_strNumberFormat, bool a_blnInfoWorks, bool blnAbbreviated)
        {
            bool    bResult = false;
            bool    bXilogHosting = (this.Flags & WINSFileDataFlags.XiLogHostFormat) == WINSFileDataFlags.XiLogHostFormat;

            // Any channel with readings enables writing, even though only channel 0 is written
            // below.
            foreach (ChannelData objData in this.Channels)
            {
                if (objData.DataReadings.Count > 0)
                {
                    bResult = true;
                    break;
                }
            }

            if (bResult)
            {
                StreamWriter objStreamWriter = null;
                try
                {
                    objStreamWriter = new StreamWriter(a_strFilename, false, this.TextEncoding);

                    // this is used for formatting numbers in an invariant way
                    LanguageConversion  objLanguageConversion   = new LanguageConversion();
                    // Numbers formatted through this provider get six decimals by default.
                    objLanguageConversion.NumberFormat.NumberDecimalDigits = 6;

                    // generic
                    string strWrite;

                    ChannelData	objChannel	= ((ChannelData)this.Channels[0]);

                    if ((this.Flags & WINSFileDataFlags.Title) == WINSFileDataFlags.Title)
                    {
                        // An empty Title falls back to the localised default.
                        string  strTitle    = (this.Title == "" ? resourceManager.GetString("srWaterIndustryStandardFile") : this.Title);
                        strWrite = "'text','Title:" + strTitle + "'";
                        objStreamWriter.WriteLine(strWrite);
                    }

                    if ((this.Flags & WINSFileDataFlags.Site) == WINSFileDataFlags.Site)
                    {
                        objStreamWriter.WriteLine("'text','Site: " + this.SiteName + "'");
                    }

                    if ((this.Flags & WINSFileDataFlags.SiteNo) == WINSFileDataFlags.SiteNo)
                    {
                        objStreamWriter.WriteLine("'text','Site No.: " + this.SiteID + "'");
                    }

                    if ((this.Flags & WINSFileDataFlags.Notes) == WINSFileDataFlags.Notes)
                    {
                        if(bXilogHosting)
                        {
                                objStreamWriter.WriteLine("'text','Notes: " + this.Notes + "'");
                        }
                        else
                        {
                            // Outside Xilog hosting, the notes label is written with no text.
                            objStreamWriter.WriteLine("'text','Notes: '");
                        }
                    }

                    if ((this.Flags & WINSFileDataFlags.MinimumPressure) == WINSFileDataFlags.MinimumPressure)
                    {
                        if(bXilogHosting)
                        {
                            string	strMin = "";
                            // A no-value minimum leaves the text after the label empty.
                            if(objChannel.Min != LoggingFunction.NO_VALUE)
                            {
                                strMin = objChannel.Min.ToString("F6", objLanguageConversion.NumberFormat) + " " + objChannel.MinUnits.Description.ToLower();
                            }
                            objStreamWriter.WriteLine("'text','minimum pressure: " + strMin + "'");
                        }
                        else
                        {
                            // Uses the default ToString of the value and the units object under
                            // the current culture.
                            objStreamWriter.WriteLine("'text','Minimum pressure: " + objChannel.Min + " " + objChannel.MinUnits + "'");
                        }
                    }

                    if ((this.Flags & WINSFileDataFlags.MaximumPressure) == WINSFileDataFlags.MaximumPressure)
                    {
                        if(bXilogHosting)
                        {
                            string	strMax = "";
                            if(objChannel.Max != LoggingFunction.NO_VALUE)
                            {
                                strMax = objChannel.Max.ToString("F6", objLanguageConversion.NumberFormat) + " " + objChannel.MaxUnits.Description.ToLower();
                            }
                            objStreamWriter.WriteLine("'text','maximum pressure: " + strMax + "'");
                        }
                        else
                        {
                            objStreamWriter.WriteLine("'text','Maximum pressure: " + objChannel.Max + " " + objChannel.MaxUnits + "'");
                        }
                    }

                    if ((this.Flags & WINSFileDataFlags.FlowTotal) == WINSFileDataFlags.FlowTotal)
                    {
                        if(bXilogHosting)
                        {
                            string	strTotal = "";
                            if(objChannel.Total != LoggingFunction.NO_VALUE)
                            {
                                // Totals are rounded to whole numbers, so 1234.6 is written as
                                // "1235".
                                strTotal = objChannel.Total.ToString("F0", objLanguageConversion.NumberFormat) + " " + objChannel.TotalUnits.Description.ToLower();
                            }
                            objStreamWriter.WriteLine("'text','flow total: " + strTotal + "'");
                        }
                        else
                        {
                            objStreamWriter.WriteLine("'text','Flow total: " + objChannel.Total + " " + objChannel.TotalUnits + "'");
                        }
                    }

                    if ((this.Flags & WINSFileDataFlags.Calibration) == WINSFileDataFlags.Calibration)
                    {
                        // Always labelled Calibration1. The {1:0.000000} format uses the current
                        // culture.
                        strWrite = string.Format(@"'text','Calibration1: {0}: {1:0.000000}'", objChannel.CalibrationDesc, objChannel.Calibration);
                        objStreamWriter.WriteLine(strWrite);
                    }

                    if ((this.Flags & WINSFileDataFlags.ChannelDesc) == WINSFileDataFlags.ChannelDesc)
                    {
                        // With AutoNumberChannels (the default), the column is written as 1; the
                        // type text is lower-cased by default.
                        strWrite = string.Format(@"'ch',{0},'{1}','{2}'", this.AutoNumberChannels ? 1 : objChannel.Number, this.ForceLowerCaseChannelType ? m_strChannelType.ToLower() : m_strChannelType, (new DataUnitsType(objChannel.Units)).ToString(true));
                        objStreamWriter.WriteLine(strWrite);

                    }

                    if ((this.Flags & WINSFileDataFlags.TimeInfo) == WINSFileDataFlags.TimeInfo)
                    {
                        if(bXilogHosting)
                        {
                            string strTime; 
                            // Seconds are added only when the start has a non-zero second.
                            strTime = m_dtReadingsStart.ToString("HH:mm", objLanguageConversion.DateTimeFormat);

                            if(this.ReadingsStart.Second!=0)
                            {
                                strTime = m_dtReadingsStart.ToString("HH:mm:ss", objLanguageConversion.DateTimeFormat);
                            }
                            double dMostAppropriateTimeUnits = LoggingFunction.GetMostAppropriateTimeUnits(this.DataInterval);
                            string strMostAppropriateTimeUnitsDescription = LoggingFunction.GetMostAppropriateTimeUnitsDesc(this.DataInterval, true);
                            // The general date format from this provider appends a time, and only
                            // the first 10 characters are kept.
                            string strProperDate = m_dtReadingsStart.Date.ToString(objLanguageConversion.DateTimeFormat).Substring(0,10);
                            string strMostAppropriateTimeUnitsString = dMostAppropriateTimeUnits.ToString("F1", objLanguageConversion.NumberFormat); 
                            string strProperReadingCount = objChannel.DataReadings.Count.ToString();

                            strWrite = "'time'," + strProperDate + "," + strTime + "," + strMostAppropriateTimeUnitsString + ",'" + strMostAppropriateTimeUnitsDescription + "'," + strProperReadingCount;
                            objStreamWriter.WriteLine(strWrite);
                        }
                        else if (a_blnInfoWorks)
                        {
                            // Remove(6,2) deletes two characters at position 6. With a short date
                            // of 15/03/2024, this gives 15/03/24.
                            strWrite = "'time'," 
                                        + m_dtReadingsStart.ToShortDateString().Remove(6,2).Replace("-","/") 
                                        + "," 
                                        + m_dtReadingsStart.ToShortTimeString() 
                                        + "," 
                                        + string.Format("{0,1:F1}",(LoggingFunction.GetMostAppropriateTimeUnits(this.DataInterval))) 
                                        + ",'" 
                                        + LoggingFunction.GetMostAppropriateTimeUnitsDesc(this.DataInterval, blnAbbreviated) 
                                        + "'," 
                                        + objChannel.DataReadings.Count;
                            objStreamWriter.WriteLine(strWrite);
                        }
                        else
                        {
                            strWrite = "'time'," 
                                        + m_dtReadingsStart.ToShortDateString() 
                                        + "," 
                                        + m_dtReadingsStart.ToShortTimeString() 
                                        + "," 
                                        + string.Format("{0,1:F1}",(LoggingFunction.GetMostAppropriateTimeUnits(this.DataInterval))) 
                                        + ",'" 
                                        + LoggingFunction.GetMostAppropriateTimeUnitsDesc(this.DataInterval, blnAbbreviated) 
                                        + "'," 
                                        + objChannel.DataReadings.Count;
                            objStreamWriter.WriteLine(strWrite);
                        }
                    }
                    foreach (double dValue in objChannel.DataReadings)
                    {
                        // No-value readings are written as NoDataValue, whatever the number
                        // format.
                        if(LoggingFunction.IsNoValueReading(dValue))
                        {
                            strWrite = NoDataValue;
                        }
                        else
                        {                            
                            if(bXilogHosting)
                            {
                                strWrite = dValue.ToString("F6", objLanguageConversion.NumberFormat);
                            }
                            else
                            {
                                // Uses the caller's format string in the current culture.
                                strWrite = dValue.ToString(a_strNumberFormat);
                            }
                        }

                        objStreamWriter.WriteLine(strWrite);
                    }

                }
                catch (Exception)
                {
                    // Any I/O or formatting failure is reported only as false.
                    bResult = false;
                }
                finally
                {
                    if (objStreamWriter != null)
                    {
                        objStreamWriter.Close();
                    }
                }
            }

            return bResult;
        }

		#endregion

	}



}
