/*
 * Holds the WINS export options with their defaults and moves them to and from XML attributes on a
 * given element. LoadSettings overwrites only the values whose attributes are present, so a
 * partial element keeps the remaining defaults or earlier values. SaveSettings writes all eight
 * attributes every time. The format flags round-trip as enum name text, such as "SiteName,
 * Channel".
 */
using System;
using System.Xml;
using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{
    public class CustomWINSSettings
    {
        #region Private Variables
        /// <summary>
        /// The flags combine as bits: the default SiteName | Channel is 1 + 4 = 5.
        /// </summary>
        [Flags]
        public enum FileFormatFlags
        {
            SiteName = 1,
            SiteID = 1 << 1,
            Channel = 1 << 2,
            Date = 1 << 3,
        };
        /// <summary>
        /// This is false by default and is passed to file-name building as AlterChannel.
        /// </summary>
        private bool m_blnAlterChannel;
        #endregion //Private Variables

        #region Private Variables
        private FileFormatFlags m_FormatFlags = FileFormatFlags.SiteName | FileFormatFlags.Channel;
        /// <summary>
        /// The value is stored without a leading dot. The exporter prepends "." before use and
        /// writes the dotted value back here.
        /// </summary>
        private string m_strDefaultExtension = "prn";
        /// <summary>
        /// This pattern text is passed unchanged to file naming.
        /// </summary>
        private string m_strDateFormat = "yymmdd";
        private string m_strFileNameSeparator = " ";
        /// <summary>
        /// NO_VALUE is formatted with two decimals under the culture current when the object is
        /// constructed.
        /// </summary>
        private string m_strNoDataValue = LoggingFunction.NO_VALUE.ToString("F2");
        /// <summary>
        /// This is the number of days counted back from the data finish time to set the start of
        /// the export window.
        /// </summary>
        private int m_intNumberOfDays = 14;
		private int m_intSiteIDLength = 5;
        #endregion //Private Variables


        #region CustomWINSSettings Public Properties

        public FileFormatFlags FormatFlags
        {
            get
            {
                return m_FormatFlags;
            }
            set
            {
                m_FormatFlags = value;
            }
        }

        public string DefaultExtension
        {
            get
            {
                return m_strDefaultExtension;
            }
            set
            {
                m_strDefaultExtension = value;
            }
        }

        public string DateFormat
        {
            get
            {
                return m_strDateFormat;
            }
            set
            {
                m_strDateFormat = value;
            }
        }

        public string FileNameSeparator
        {
            get
            {
                return m_strFileNameSeparator;
            }
            set
            {
                m_strFileNameSeparator = value;
            }
        }

        public string NoDataValue
        {
            get
            {
                return m_strNoDataValue;
            }
            set
            {
                m_strNoDataValue = value;
            }
        }

        public int NumberOfDays
        {
            get
            {
                return m_intNumberOfDays;
            }
            set
            {
                m_intNumberOfDays = value;
            }
        }

		public int SiteIDLength
		{
			get
			{
				return m_intSiteIDLength;
			}
			set 
			{
				m_intSiteIDLength = value;
			}
		}

        public bool AlterChannel
        {
            get
            {
                return m_blnAlterChannel;
            }
            set
            {
                m_blnAlterChannel = value;
            }
        }
        #endregion

        #region CustomWINSSettings Public Methods
        /// <summary>
        /// Enum.Parse ignores case and accepts comma-separated names or a number. Bad flag text
        /// throws, as do Convert failures for numberOfDays, siteIDLength or AlterChannel, and any
        /// attributes before the failing one have already been applied.
        /// </summary>
        public void LoadSettings(XmlElement objXmlElement)
        {
            if (objXmlElement.HasAttribute("fileFormatFlags"))
                m_FormatFlags = (FileFormatFlags)
                        Enum.Parse(typeof(FileFormatFlags),
                        objXmlElement.Attributes["fileFormatFlags"].Value, true);

            if (objXmlElement.HasAttribute("extension"))
                m_strDefaultExtension = objXmlElement.Attributes["extension"].Value;

            if (objXmlElement.HasAttribute("fileNameSeparator"))
                m_strFileNameSeparator = objXmlElement.Attributes["fileNameSeparator"].Value;

            if (objXmlElement.HasAttribute("noDataValue"))
                m_strNoDataValue = objXmlElement.Attributes["noDataValue"].Value;

            if (objXmlElement.HasAttribute("numberOfDays"))
                m_intNumberOfDays = Convert.ToInt32(objXmlElement.Attributes["numberOfDays"].Value);

            if (objXmlElement.HasAttribute("dateFormat"))
                m_strDateFormat = objXmlElement.Attributes["dateFormat"].Value;

			if (objXmlElement.HasAttribute("siteIDLength"))
				m_intSiteIDLength = Convert.ToInt32(objXmlElement.Attributes["siteIDLength"].Value);

            // Unlike the other attributes, this name starts with a capital letter, and it must
            // match exactly as "AlterChannel" to be read.
            if (objXmlElement.HasAttribute("AlterChannel"))
                m_blnAlterChannel = Convert.ToBoolean(objXmlElement.Attributes["AlterChannel"].Value);

        }

        /// <summary>
        /// Booleans are written as "True" or "False", which Convert.ToBoolean reads back. Flags are
        /// written as names such as "SiteName, Channel", which Enum.Parse accepts.
        /// </summary>
        public void SaveSettings(XmlElement objXmlElement)
        {
            objXmlElement.SetAttribute("fileFormatFlags", m_FormatFlags.ToString());
            objXmlElement.SetAttribute("extension", m_strDefaultExtension);
            objXmlElement.SetAttribute("fileNameSeparator", m_strFileNameSeparator);
            objXmlElement.SetAttribute("noDataValue", m_strNoDataValue);
            objXmlElement.SetAttribute("numberOfDays", m_intNumberOfDays.ToString());
            objXmlElement.SetAttribute("dateFormat", m_strDateFormat);
			objXmlElement.SetAttribute("siteIDLength", m_intSiteIDLength.ToString());
            objXmlElement.SetAttribute("AlterChannel", m_blnAlterChannel.ToString());
        }
        #endregion //CustomWINSSettings Public Methods
    }




}
