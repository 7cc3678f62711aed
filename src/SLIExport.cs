using PrimeWorks.PlugIn;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using System;
using System.Collections.Generic;

namespace Valmebex.WINSFormat
{
    class SLISiteInfo : IComparable
    {
        public readonly PWObject PWObject;

        private string m_strSiteID = "";
        private string m_strOriginalSiteID = "";

        /// <summary>
        /// Name of the current site
        /// </summary>
        public string SiteName
        {
            get
            {
                return PWObject.Name;
            }
        }

         

        /// <summary>
        /// SiteID
        /// </summary>
        public string SiteID
        {
            get { return m_strSiteID; }
            set { m_strSiteID = value; }
        }

        /// <summary>
        /// TRUE when SiteID has been changed since being created
        /// </summary>
        public bool HasSiteIDChanged
        {
            get
            {
                // Compares against the ID given to the constructor, so setting the same value back
                // clears the flag.
                return (SiteID != m_strOriginalSiteID);
            }
        }

        public SLISiteInfo(PWObject objPWObject, string strSiteID)
        {
            PWObject = objPWObject;
            m_strSiteID = strSiteID;
            m_strOriginalSiteID = m_strSiteID;
            
        }

        public override string ToString()
        {
            return SiteName;
        }


        #region IComparable Members

        public int CompareTo(object obj)
        {
            // obj must be an SLISiteInfo. Anything else makes the cast give null, and the call
            // throws. Ordering uses the site name only.
            return (string.Compare(this.ToString(), (obj as SLISiteInfo).ToString()));
        }


        #endregion
    }


    #region ClassSorter
    public class ClassSorter : System.Collections.IComparer
    {
        public enum SortByColumn
        {
            SiteName = 0,
            SiteID = 1
        }

        /// <summary>
        /// Column to sort the site list by: SiteName or SiteID.
        /// </summary>
        protected ClassSorter.SortByColumn sortByColumn;
        protected System.Windows.Forms.SortOrder sortDirection;

        /// <summary>
        /// Constructor that takes the column index for the sorting and its direction
        /// </summary>
        /// <param name="sortByColumn">Column header to sort by</param>
        /// <param name="sortDirection">Direction of sorting</param>
        public ClassSorter(
            ClassSorter.SortByColumn sortByColumn,
            System.Windows.Forms.SortOrder sortDirection)
        {
            this.sortByColumn = sortByColumn;
            this.sortDirection = sortDirection;
        }

        /// <summary>
        /// This method will sort the listview based on the sortorder and the
        ///  mapping done in the enumeration ClassSorter.SortByColumn.
        /// </summary>
        /// <param name="x">SLISiteInfo Obj instance containing the Site Information</param>
        /// <param name="y">SLISiteInfo Obj instance containing the Site Information</param>
        /// <returns>int - sorting order to compare the string for Sorting</returns>
        public int Compare(object x, object y)
        {
            
            // Convert.ToBoolean on the enum maps 0 (SiteName) to false and any other value to
            // true, which selects SiteID.
            string strSortByProperty = Convert.ToBoolean(sortByColumn) ? "SiteID":"SiteName";


            // Both items need a public property with that name whose value is not null. Otherwise
            // the reflection call throws.
            string strX = x.GetType().GetProperty(strSortByProperty).GetValue(x, null).ToString();
            string strY = y.GetType().GetProperty(strSortByProperty).GetValue(y, null).ToString();

            // Every order other than Ascending, including None, sorts descending.
            if (System.Windows.Forms.SortOrder.Ascending == sortDirection)
                return (string.Compare(strX, strY));
            else
                return (string.Compare(strY, strX));
        }
    }
    #endregion ClassSorter
}
