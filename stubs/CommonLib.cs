// Stand-in for the host application's libraries PrimeWorks.CommonLib, Valmebex.Utilities and
// Valmebex.SLI. It is not the host's code; it holds only the members the plug-in uses.
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using PrimeWorks.DataBaseLibrary;

namespace PrimeWorks.CommonLib
{
    /// <summary>
    /// The host's label.
    /// </summary>
    public class LabelEx : Label
    {
    }

    /// <summary>
    /// The host's progress display, kept as values.
    /// </summary>
    public class PWProgressBar
    {
        public int Progress;
        public bool HasAborted;
        public bool CursorBusy;

        /// <summary>
        /// Lets the host's window repaint.
        /// </summary>
        public void Service()
        {
            Application.DoEvents();
        }
    }

    /// <summary>
    /// The host's non-modal message box: writes its caption and text to standard error.
    /// </summary>
    public static class ModelessMessageBox
    {
        public static void Show(string strText, string strCaption)
        {
            Console.Error.WriteLine(strCaption + ": " + strText);
        }

        public static void Show(string strText, string strCaption, MessageBoxButtons eButtons, MessageBoxIcon eIcon)
        {
            Show(strText, strCaption);
        }
    }
}

namespace Valmebex.Utilities
{
    /// <summary>
    /// The host's settings file, HostConfig.xml in the working directory.
    /// </summary>
    public class ConfigFile
    {
        public const string FILE_NAME = "HostConfig.xml";

        private XmlDocument m_objDocument = new XmlDocument();

        public ConfigFile()
        {
            if (File.Exists(FILE_NAME))
                m_objDocument.Load(FILE_NAME);
            else
                m_objDocument.AppendChild(m_objDocument.CreateElement("configuration"));
        }

        /// <summary>
        /// The top-level element of that name, or null.
        /// </summary>
        public XmlElement GetXMLElement(string strName)
        {
            return m_objDocument.DocumentElement[strName];
        }

        /// <summary>
        /// Adds a top-level element of that name.
        /// </summary>
        public XmlElement CreateElement(string strName)
        {
            return (XmlElement)m_objDocument.DocumentElement.AppendChild(m_objDocument.CreateElement(strName));
        }

        public void Save()
        {
            m_objDocument.Save(FILE_NAME);
        }
    }

    /// <summary>
    /// The host's resource manager.
    /// </summary>
    public class ResourceManagerEx : ResourceManager
    {
        public ResourceManagerEx(string strBaseName, Assembly objAssembly) : base(strBaseName, objAssembly)
        {
        }
    }
}

namespace Valmebex.SLI
{
    /// <summary>
    /// A site's SLI settings, kept in the database as the site's config data.
    /// </summary>
    public class SLILoggerConfig : LoggerConfig
    {
        private PWObject m_objSite;

        public string SiteID = "";

        public SLILoggerConfig(PWObject objSite)
        {
            m_objSite = objSite;
        }

        public string SiteName
        {
            get { return m_objSite.Name; }
        }
    }
}
