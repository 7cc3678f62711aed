using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using Valmebex.WINSFormat.Example;

// the tests share the working directory, where the host's config file lies, and open forms
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// Each test runs in a new folder of its own, which is the working directory.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "wins-" + Guid.NewGuid().ToString("N"));
        private readonly string m_strOldDirectory = Environment.CurrentDirectory;
        private readonly CultureInfo m_objOldCulture = Thread.CurrentThread.CurrentCulture;
        private Exception m_objShownError;

        /// <summary>
        /// In the UK culture that the host runs in.
        /// </summary>
        protected TestBase()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = m_objOldCulture;
            Environment.CurrentDirectory = m_strOldDirectory;
            Directory.Delete(Folder, true);
            if (m_objShownError != null)
                throw new Exception("A form's action failed", m_objShownError);
        }

        /// <summary>
        /// A file that ships with the example.
        /// </summary>
        protected static string Sample(string strName)
        {
            return Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestBase).Assembly.CodeBase).LocalPath), strName);
        }

        protected static Host SampleHost()
        {
            return new Host(DataBase.Load(Sample("sample-database.xml")));
        }

        /// <summary>
        /// A host whose database holds the objects given as the database file's XML.
        /// </summary>
        protected Host HostOf(string strObjects)
        {
            return new Host(DataBase.Load(WriteFile("db.xml", "<database>" + strObjects + "</database>")));
        }

        protected static string Function(string strType, string strUnits, string strReadingsType, int iInterval, string strStart, string strValues)
        {
            return string.Format("<function name=\"{0}\" type=\"{0}\" units=\"{1}\" readingsType=\"{2}\" interval=\"{3}\" start=\"{4}\">{5}</function>",
                strType, strUnits, strReadingsType, iInterval, strStart, strValues);
        }

        protected static LoggingFunction NewFunction(string strName, LoggingFunctionEnum eType, DataUnitsEnum eUnits, ReadingsTypeEnum eReadingsType, int iInterval, DateTime dtStart, params double[] adValues)
        {
            LoggingFunction objLoggingFunction = new LoggingFunction();
            objLoggingFunction.SiteName = "Site A";
            objLoggingFunction.Name = strName;
            objLoggingFunction.Type = (LoggingFunctionType)eType;
            objLoggingFunction.DataUnits = (DataUnitsType)eUnits;
            objLoggingFunction.ReadingsType = (ReadingsType)eReadingsType;
            objLoggingFunction.DataInterval = TimeSpan.FromSeconds(iInterval);
            objLoggingFunction.AddLoggedDataBlock(dtStart, new ArrayList(adValues), objLoggingFunction.DataUnits);
            return objLoggingFunction;
        }

        protected string WriteFile(string strName, params string[] astrLines)
        {
            string strPath = Path.Combine(Folder, strName);
            File.WriteAllLines(strPath, astrLines);
            return strPath;
        }

        protected string[] Lines(string strName)
        {
            return File.ReadAllLines(Path.Combine(Folder, strName));
        }

        /// <summary>
        /// Runs objAction on the first form of type T that opens, as a modal dialog runs; a failure
        /// closes the form and fails the test.
        /// </summary>
        protected void WhenShown<T>(Action<T> objAction) where T : Form
        {
            System.Windows.Forms.Timer objTimer = new System.Windows.Forms.Timer();
            objTimer.Interval = 50;
            objTimer.Tick += delegate
            {
                foreach (Form objForm in Application.OpenForms)
                {
                    if (objForm is T && objForm.Visible)
                    {
                        objTimer.Stop();
                        try
                        {
                            objAction((T)objForm);
                        }
                        catch (Exception ex)
                        {
                            m_objShownError = ex;
                            objForm.Close();
                        }
                        return;
                    }
                }
            };
            objTimer.Start();
        }

        /// <summary>
        /// What objAction writes to standard error, where the host's message box writes.
        /// </summary>
        protected static string StandardError(Action objAction)
        {
            TextWriter objOldError = Console.Error;
            StringWriter objErrors = new StringWriter();
            Console.SetError(objErrors);
            try
            {
                objAction();
            }
            finally
            {
                Console.SetError(objOldError);
            }
            return objErrors.ToString();
        }

        protected static T Find<T>(Form objForm, string strName) where T : Control
        {
            return (T)objForm.Controls.Find(strName, true)[0];
        }
    }
}
