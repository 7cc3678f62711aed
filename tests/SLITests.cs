/*
 * Checks the SLI export, which names files by site ID and date and exports nothing while any site
 * lacks an ID. Also checks the site ID editor and its sorter. Tests replace the host's ShowForm
 * delegate to drive the editor and return its dialog result; both Program.EditSiteIDs and the
 * failing export open the editor through it. SiteID reads a site's stored ID back from the
 * database, and Rows renders the editor's list as name=ID pairs.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using PrimeWorks.DataBaseLibrary;
using Valmebex.SLI;
using Valmebex.WINSFormat.Example;
using Xunit;

namespace Valmebex.WINSFormat.Tests
{
    /// <summary>
    /// The SLI export and the site ID editor.
    /// </summary>
    public class SLITests : TestBase
    {
        /// <summary>
        /// Null when no SLILoggerConfig is stored for the site.
        /// </summary>
        private static string SiteID(Host objHost, string strSite)
        {
            SLILoggerConfig objConfig = objHost.Database.GetConfigData(objHost.Database.FindObject(strSite, ObjectType.Site, null, false), typeof(SLILoggerConfig)) as SLILoggerConfig;
            return objConfig == null ? null : objConfig.SiteID;
        }

        /// <summary>
        /// Takes subitem 1 as the ID column, so each item needs at least two columns.
        /// </summary>
        private static string[] Rows(ListView objListView)
        {
            string[] astrRows = new string[objListView.Items.Count];
            for (int i = 0; i < astrRows.Length; i++)
                astrRows[i] = objListView.Items[i].Text + "=" + objListView.Items[i].SubItems[1].Text;
            return astrRows;
        }

        [Fact]
        public void ExportsLoggedDataToFilesNamedBySiteIDAndDate()
        {
            Assert.Equal(2, Program.Export(SampleHost(), new SLIFileExport(), Folder, false, false, false));
            // The header adds a Site No. line holding the ID, and values are written with two
            // decimals, so 1.5 becomes 1.50.
            Assert.Equal(new string[] { "'text','Title:Standard Logger Interface Data File'", "'text','Site: North Reservoir'", "'text','Site No.: 12345'",
                "'ch',1,'flow','m3/d'", "'time',07/03/2014,00:15,15.0,'min',96", "1.50" }, new ArraySegment<string>(Lines("12345070.314"), 0, 6));
            Assert.Equal("32.00", Lines("67890010.314")[5]);

            // as new data, with the site ID from the host's OnGetSiteID
            Assert.Equal(2, Program.Export(SampleHost(), new SLIFileExport(), Path.Combine(Folder, "new"), false, true, false));
            Assert.True(File.Exists(Path.Combine(Folder, "new", "12345070.314")));
        }

        [Fact]
        public void ExportsNothingAndOpensTheEditorWhereASiteHasNoID()
        {
            Host objHost = HostOf("<object type=\"Site\" name=\"A\"><sli siteID=\"1\" /><object type=\"LoggedData\" name=\"Flow\">"
                + Function("Flow", "l/s", "Daily", 86400, "2014-03-07T00:00:00", "1") + "</object></object><object type=\"Site\" name=\"B\" />");
            string strSelected = null;
            // Stands in for showing the editor modally. It records which site is selected when the
            // form opens, then cancels.
            objHost.ShowForm = delegate(Form objForm)
            {
                objForm.Show();
                strSelected = Find<ListView>(objForm, "lvwSites").SelectedItems[0].Text;
                objForm.Close();
                return DialogResult.Cancel;
            };
            string strErrors = StandardError(delegate { Assert.Equal(0, Program.Export(objHost, new SLIFileExport(), Path.Combine(Folder, "out"), false, false, false)); });
            // The message names site B. Export returns 0 and writes no file, even for site A,
            // which has an ID; the out folder is still created.
            Assert.Equal("Error - B: A site has no site ID. Enter a site ID for every site, then export again.", strErrors.Trim());
            Assert.Equal("B", strSelected);
            Assert.Empty(Directory.GetFiles(Path.Combine(Folder, "out")));
        }

        [Fact]
        public void EditorSortsByColumnAndSavesChangedIDsOnOKOnly()
        {
            Host objHost = SampleHost();
            // A site with no ID, which appears in the list with an empty ID.
            new PWObject(ObjectType.Site, "East Hill", objHost.Database.RootPWObject);
            string[][] aastrRows = new string[2][];
            objHost.ShowForm = delegate(Form objForm)
            {
                objForm.Show();
                ListView objListView = Find<ListView>(objForm, "lvwSites");
                // OnColumnClick is protected, so reflection is used to raise the ID column's
                // click, which the editor sorts on.
                MethodInfo objColumnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                objColumnClick.Invoke(objListView, new object[] { new ColumnClickEventArgs(1) });
                // The first click sorts by ID ascending, putting the empty ID first.
                aastrRows[0] = Rows(objListView);
                // A second click on the same column reverses the order, so the East Hill item
                // becomes index 2.
                objColumnClick.Invoke(objListView, new object[] { new ColumnClickEventArgs(1) });
                objListView.Items[2].Selected = true;
                Find<TextBox>(objForm, "txtSiteID").Text = "555";
                aastrRows[1] = Rows(objListView);
                Find<Button>(objForm, "btnClose").PerformClick();
                // Returning the form's own result lets EditSiteIDs tell OK from Cancel.
                return objForm.DialogResult;
            };
            Program.EditSiteIDs(objHost);
            Assert.Equal(new string[] { "East Hill=", "North Reservoir=12345", "South Tower=67890" }, aastrRows[0]);
            Assert.Equal(new string[] { "South Tower=67890", "North Reservoir=12345", "East Hill=555" }, aastrRows[1]);
            // OK saves the changed ID and leaves the unchanged one as it was.
            Assert.Equal("12345", SiteID(objHost, "North Reservoir"));
            Assert.Equal("555", SiteID(objHost, "East Hill"));

            objHost.ShowForm = delegate(Form objForm)
            {
                objForm.Show();
                Find<ListView>(objForm, "lvwSites").Items[0].Selected = true;
                // The ID typed here is discarded by Cancel, whichever site item 0 is.
                Find<TextBox>(objForm, "txtSiteID").Text = "999";
                Find<Button>(objForm, "btnCancel").PerformClick();
                return objForm.DialogResult;
            };
            Program.EditSiteIDs(objHost);
            Assert.Equal("555", SiteID(objHost, "East Hill"));
        }

        [Fact]
        public void SortsSitesByNameOrIDAndTellsAChangedID()
        {
            PWObject objRoot = new PWObject(ObjectType.Root, "root", null);
            SLISiteInfo objB = new SLISiteInfo(new PWObject(ObjectType.Site, "B", objRoot), "2");
            SLISiteInfo objA = new SLISiteInfo(new PWObject(ObjectType.Site, "A", objRoot), "3");
            SLISiteInfo objC = new SLISiteInfo(new PWObject(ObjectType.Site, "C", objRoot), "1");
            ArrayList arSites = new ArrayList(new object[] { objB, objA, objC });
            arSites.Sort(new ClassSorter(ClassSorter.SortByColumn.SiteName, SortOrder.Ascending));
            Assert.Equal(new object[] { objA, objB, objC }, arSites.ToArray());
            arSites.Sort(new ClassSorter(ClassSorter.SortByColumn.SiteID, SortOrder.Ascending));
            Assert.Equal(new object[] { objC, objB, objA }, arSites.ToArray());
            // With SortOrder.None, the order from the ID sort stays as it was.
            arSites.Sort(new ClassSorter(ClassSorter.SortByColumn.SiteName, SortOrder.None));
            Assert.Equal(new object[] { objC, objB, objA }, arSites.ToArray());

            // The flag compares against the ID given to the constructor, so setting that value
            // back clears it.
            Assert.False(objA.HasSiteIDChanged);
            objA.SiteID = "30";
            Assert.True(objA.HasSiteIDChanged);
            objA.SiteID = "3";
            Assert.False(objA.HasSiteIDChanged);
        }
    }
}
