/*
 * Plain record for one logging channel: name, number, logging function, units, min/max/total each
 * with its own units, calibration, and a list of readings.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using PrimeWorks.CommonData;

namespace Valmebex.WINSFormat
{
	public class ChannelData
	{
		public ChannelDataFlags Flags;
		public string Name = "";
		public int Number = 1;
		public LoggingFunctionEnum Type = LoggingFunctionEnum.None;
		public DataUnitsEnum Units = DataUnitsEnum.None;
		/// <summary>
		/// Min, Max, Total and Calibration start at LoggingFunction.NO_VALUE until assigned.
		/// </summary>
		public double Min = LoggingFunction.NO_VALUE;
		public DataUnitsType MinUnits = new DataUnitsType();
		public double Max = LoggingFunction.NO_VALUE;
		public DataUnitsType MaxUnits = new DataUnitsType();
		public double Total = LoggingFunction.NO_VALUE;
		public DataUnitsType TotalUnits = new DataUnitsType();
		public double Calibration = LoggingFunction.NO_VALUE;
		public string CalibrationDesc = "";
		/// <summary>
		/// Untyped ArrayList, so readers must cast each reading.
		/// </summary>
		public ArrayList DataReadings = new ArrayList();
	}
}
