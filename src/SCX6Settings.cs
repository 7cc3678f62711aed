using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{
    /// <summary>
    /// SCX6 format settings.
    /// </summary>
    public class SCX6Settings
    {
        /// <summary>
        /// Flow units to use.
        /// </summary>
        private DataUnitsEnum m_FlowUnits = DataUnitsEnum.CubicMetres;
        /// <summary>
        /// Flow units used on export. Cubic metres until the settings dialog changes them.
        /// </summary>
        public DataUnitsEnum FlowUnits
        {
            get
            {
                return m_FlowUnits;
            }
            set
            {
                m_FlowUnits = value;
            }
        }

    }
}
