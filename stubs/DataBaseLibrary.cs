// Stand-in for the host application's library PrimeWorks.DataBaseLibrary: the host's database in its
// plainest form, a tree of objects kept in an XML file. It is not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using PrimeWorks.CommonData;
using Valmebex.SLI;

namespace PrimeWorks.DataBaseLibrary
{
    /// <summary>
    /// Kinds of database object; Channel matches every kind that holds logged data.
    /// </summary>
    [Flags]
    public enum ObjectType
    {
        Root = 0x01,
        Site = 0x02,
        Logger = 0x04,
        LoggerChannel = 0x08,
        LoggingFunction = 0x10,
        EventLoggingFunction = 0x20,
        LoggedData = 0x40,
        Channel = LoggerChannel | LoggingFunction | EventLoggingFunction | LoggedData
    }

    /// <summary>
    /// Config data that a logger or site keeps in the database.
    /// </summary>
    public class LoggerConfig
    {
    }

    /// <summary>
    /// An object of the database tree.
    /// </summary>
    public class PWObject
    {
        /// <summary>
        /// Called for each object that RecurseObjects visits; a non-null result stops the visit.
        /// </summary>
        public delegate PWObject RecurseObjectsHandler(PWObject a_objPWObject, object a_objData);

        public string Name;
        public string PhoneNumber = "";
        public readonly ObjectType DataObjectType;
        public readonly PWObject Parent;
        public readonly List<PWObject> Children = new List<PWObject>();
        public DateTime SelectedDataStart = DateTime.MinValue;
        public DateTime SelectedDataEnd = DateTime.MaxValue;

        internal LoggingFunction LoggedData;
        internal ArrayList ConfigData = new ArrayList();

        public PWObject(ObjectType eType, string strName, PWObject objParent)
        {
            DataObjectType = eType;
            Name = strName;
            Parent = objParent;
            if (objParent != null)
                objParent.Children.Add(this);
        }

        /// <summary>
        /// Visits this object and all under it; stops at, and returns, the first object the
        /// handler returns.
        /// </summary>
        public PWObject RecurseObjects(RecurseObjectsHandler objHandler, object objData)
        {
            PWObject objResult = objHandler(this, objData);
            for (int i = 0; objResult == null && i < Children.Count; i++)
                objResult = Children[i].RecurseObjects(objHandler, objData);
            return objResult;
        }
    }

    /// <summary>
    /// The database: sites, their loggers and the loggers' channels with their logged data.
    /// </summary>
    public class DataBase
    {
        private PWObject m_objRoot = new PWObject(ObjectType.Root, "Database", null);

        public PWObject RootPWObject
        {
            get { return m_objRoot; }
        }

        /// <summary>
        /// The site that holds the object, or the object itself where it is a site.
        /// </summary>
        public static PWObject GetAssociatedSite(PWObject a_objPWObject)
        {
            while (a_objPWObject != null && a_objPWObject.DataObjectType != ObjectType.Site)
                a_objPWObject = a_objPWObject.Parent;
            return a_objPWObject;
        }

        /// <summary>
        /// The object's logged data, named after its site; null where it has none.
        /// </summary>
        public LoggingFunction GetLoggedData(PWObject a_objPWObject)
        {
            LoggingFunction objLoggingFunction = a_objPWObject.LoggedData;
            PWObject objSite = GetAssociatedSite(a_objPWObject);
            if (objLoggingFunction != null && objSite != null)
                objLoggingFunction.SiteName = objSite.Name;
            return objLoggingFunction;
        }

        /// <summary>
        /// The object's config data of that type, or null.
        /// </summary>
        public object GetConfigData(PWObject a_objPWObject, Type objType)
        {
            if (a_objPWObject != null)
            {
                foreach (object objConfig in a_objPWObject.ConfigData)
                {
                    if (objType.IsInstanceOfType(objConfig))
                        return objConfig;
                }
            }
            return null;
        }

        /// <summary>
        /// The object's first config data or, with blnInherited, that of the nearest object above
        /// it that has one.
        /// </summary>
        public object GetConfigData(PWObject a_objPWObject, bool blnInherited)
        {
            for (PWObject objPWObject = a_objPWObject; objPWObject != null; objPWObject = blnInherited ? objPWObject.Parent : null)
            {
                object objConfig = GetConfigData(objPWObject, typeof(object));
                if (objConfig != null)
                    return objConfig;
            }
            return null;
        }

        /// <summary>
        /// Keeps the config data with the object, in place of any of the same type.
        /// </summary>
        public void SaveConfigData(PWObject a_objPWObject, object objConfig)
        {
            a_objPWObject.ConfigData.Remove(GetConfigData(a_objPWObject, objConfig.GetType()));
            a_objPWObject.ConfigData.Add(objConfig);
        }

        /// <summary>
        /// The first object of that name and type under objParent (the root where null), made
        /// there when missing and blnCreate.
        /// </summary>
        public PWObject FindObject(string strName, ObjectType eType, PWObject objParent, bool blnCreate)
        {
            PWObject objStart = objParent == null ? m_objRoot : objParent;
            PWObject objFound = objStart.RecurseObjects(delegate(PWObject objPWObject, object objData)
            {
                return IsObject(objPWObject, strName, eType) ? objPWObject : null;
            }, null);
            if (objFound == null && blnCreate)
                objFound = new PWObject(eType, strName, objStart);
            return objFound;
        }

        private static bool IsObject(PWObject objPWObject, string strName, ObjectType eType)
        {
            return (objPWObject.DataObjectType & eType) != 0 && string.Equals(objPWObject.Name, strName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Files the logging function under its site (made where missing), as a channel named by
        /// its description; readings of a channel already there with that readings type are added
        /// to it.
        /// </summary>
        public void SaveLoggedData(LoggingFunction objLoggingFunction)
        {
            PWObject objSite = FindObject(objLoggingFunction.SiteName, ObjectType.Site, null, true);
            PWObject objChannel = objSite.RecurseObjects(delegate(PWObject objPWObject, object objData)
            {
                bool blnMatch = IsObject(objPWObject, objLoggingFunction.FullDescription, ObjectType.Channel) && (objPWObject.LoggedData == null
                    || objPWObject.LoggedData.ReadingsType.ReadingsTypeEnum == objLoggingFunction.ReadingsType.ReadingsTypeEnum);
                return blnMatch ? objPWObject : null;
            }, null);
            if (objChannel == null)
                objChannel = new PWObject(ObjectType.LoggerChannel, objLoggingFunction.FullDescription, objSite);
            if (objChannel.LoggedData == null)
            {
                objChannel.LoggedData = objLoggingFunction;
                return;
            }
            double dValue;
            DateTime dtTime;
            for (bool blnMore = objLoggingFunction.GetFirstReading(out dValue, out dtTime, DateTime.MinValue, true); blnMore;
                blnMore = objLoggingFunction.GetNextReading(out dValue, out dtTime, DateTime.MaxValue))
                objChannel.LoggedData.AddLoggedDataBlock(dtTime, new ArrayList { dValue }, objLoggingFunction.DataUnits);
        }

        #region XML file

        /// <summary>
        /// Reads a database file: nested "object" elements (type, name, phone), a site's "sli"
        /// element (siteID) and an object's "function" element (name, type, units, readingsType,
        /// interval in seconds, start, and the readings as its text).
        /// </summary>
        public static DataBase Load(string strFileName)
        {
            XmlDocument objDocument = new XmlDocument();
            objDocument.Load(strFileName);
            DataBase objDataBase = new DataBase();
            LoadObjects(objDocument.DocumentElement, objDataBase.m_objRoot);
            return objDataBase;
        }

        private static void LoadObjects(XmlElement objElement, PWObject objPWObject)
        {
            foreach (XmlNode objNode in objElement.ChildNodes)
            {
                XmlElement objChild = objNode as XmlElement;
                if (objChild == null)
                    continue;
                if (objChild.Name == "object")
                {
                    PWObject objNew = new PWObject((ObjectType)Enum.Parse(typeof(ObjectType), objChild.GetAttribute("type")), objChild.GetAttribute("name"), objPWObject);
                    objNew.PhoneNumber = objChild.GetAttribute("phone");
                    LoadObjects(objChild, objNew);
                }
                else if (objChild.Name == "sli")
                {
                    SLILoggerConfig objConfig = new SLILoggerConfig(objPWObject);
                    objConfig.SiteID = objChild.GetAttribute("siteID");
                    objPWObject.ConfigData.Add(objConfig);
                }
                else if (objChild.Name == "function")
                {
                    LoggingFunction objLoggingFunction = new LoggingFunction();
                    objLoggingFunction.Name = objChild.GetAttribute("name");
                    objLoggingFunction.Type = LoggingFunctionType.Parse(objChild.GetAttribute("type"));
                    objLoggingFunction.DataUnits = DataUnitsType.Parse(objChild.GetAttribute("units"));
                    objLoggingFunction.ReadingsType = new ReadingsType((ReadingsTypeEnum)Enum.Parse(typeof(ReadingsTypeEnum), objChild.GetAttribute("readingsType")));
                    objLoggingFunction.DataInterval = TimeSpan.FromSeconds(double.Parse(objChild.GetAttribute("interval"), CultureInfo.InvariantCulture));
                    ArrayList arValues = new ArrayList();
                    foreach (string strValue in objChild.InnerText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        arValues.Add(double.Parse(strValue, CultureInfo.InvariantCulture));
                    objLoggingFunction.AddLoggedDataBlock(DateTime.Parse(objChild.GetAttribute("start"), CultureInfo.InvariantCulture), arValues, objLoggingFunction.DataUnits);
                    objPWObject.LoggedData = objLoggingFunction;
                }
            }
        }

        /// <summary>
        /// Writes the database file; gaps between readings are written as no-value readings.
        /// </summary>
        public void Save(string strFileName)
        {
            XmlDocument objDocument = new XmlDocument();
            objDocument.AppendChild(objDocument.CreateElement("database"));
            foreach (PWObject objChild in m_objRoot.Children)
                SaveObject(objDocument.DocumentElement, objChild);
            objDocument.Save(strFileName);
        }

        private static void SaveObject(XmlElement objParent, PWObject objPWObject)
        {
            XmlElement objElement = (XmlElement)objParent.AppendChild(objParent.OwnerDocument.CreateElement("object"));
            objElement.SetAttribute("type", objPWObject.DataObjectType.ToString());
            objElement.SetAttribute("name", objPWObject.Name);
            if (objPWObject.PhoneNumber.Length > 0)
                objElement.SetAttribute("phone", objPWObject.PhoneNumber);
            foreach (object objConfig in objPWObject.ConfigData)
            {
                if (objConfig is SLILoggerConfig)
                    ((XmlElement)objElement.AppendChild(objParent.OwnerDocument.CreateElement("sli"))).SetAttribute("siteID", ((SLILoggerConfig)objConfig).SiteID);
            }
            LoggingFunction objLoggingFunction = objPWObject.LoggedData;
            if (objLoggingFunction != null)
            {
                XmlElement objFunction = (XmlElement)objElement.AppendChild(objParent.OwnerDocument.CreateElement("function"));
                objFunction.SetAttribute("name", objLoggingFunction.Name);
                objFunction.SetAttribute("type", objLoggingFunction.Type.ToString());
                objFunction.SetAttribute("units", objLoggingFunction.DataUnits.ToString(true));
                objFunction.SetAttribute("readingsType", objLoggingFunction.ReadingsType.ReadingsTypeEnum.ToString());
                objFunction.SetAttribute("interval", objLoggingFunction.DataInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture));
                objFunction.SetAttribute("start", objLoggingFunction.DataStart.ToString("s", CultureInfo.InvariantCulture));
                StringBuilder objValues = new StringBuilder();
                DateTime dtNext = objLoggingFunction.DataStart;
                double dValue;
                DateTime dtTime;
                for (bool blnMore = objLoggingFunction.GetFirstReading(out dValue, out dtTime, DateTime.MinValue, true); blnMore;
                    blnMore = objLoggingFunction.GetNextReading(out dValue, out dtTime, DateTime.MaxValue))
                {
                    for (; dtNext < dtTime; dtNext += objLoggingFunction.DataInterval)
                        objValues.Append(LoggingFunction.NO_VALUE.ToString(CultureInfo.InvariantCulture) + " ");
                    objValues.Append(dValue.ToString("R", CultureInfo.InvariantCulture) + " ");
                    dtNext = dtTime + objLoggingFunction.DataInterval;
                }
                objFunction.InnerText = objValues.ToString().TrimEnd();
            }
            foreach (PWObject objChild in objPWObject.Children)
                SaveObject(objElement, objChild);
        }

        #endregion
    }
}
