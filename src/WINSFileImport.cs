/*
 * Imports WINS-format files, including SLI files, chosen through the host's native import dialog.
 * Exec answers two host commands: one describes the file filter, the other runs ImportData.
 * ImportData reads each file into a WINSFile and turns every channel into a LoggingFunction. It
 * adds extra functions for any maximum, minimum or total values that a channel's flags mark as
 * present, and adjusts names and timestamps for XiLog files. Each function is then saved through
 * the host's DataBase command, with progress split between reading and saving.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using PrimeWorks;
using PrimeWorks.CommonLib;
using PrimeWorks.CommonData;
using PrimeWorks.DataBaseLibrary;
using PrimeWorks.PlugIn;

namespace Valmebex.WINSFormat
{
	/// <summary>
	/// Reads WINS Format Files into database
	/// </summary>
	public class WINSFileImport: IPlugBI
	{
		private IHostBI				m_objHost;
		/// <summary>
		/// Taken from the import argument at the start of each ImportData call; it is used for
		/// progress, abort checks and the busy cursor.
		/// </summary>
		private PWProgressBar		mobjPWProgressBar;
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Valmebex.WINSFormat.Language", System.Reflection.Assembly.GetExecutingAssembly());
		#region IPlugBI Members

		string IPlugBI.PlugID
		{
			get 
			{ 
				return "WINSFileImport";
			}
		}
		
		string IPlugBI.Name
		{
			get 
			{ 
				return "Water Industry Standard (WINS) File Import";
			}
		}
		
		string IPlugBI.Version
		{
			get 
			{
				return "1.00.00.00";
			}
		}
		
		IHostBI IPlugBI.Host
		{
			get 
			{ 
				return m_objHost;
			}

			set
			{
				m_objHost = value;
			}
		}
		
		bool IPlugBI.Exec(PlugCmd objPlugCommand)
		{
			bool bHandled = false;

			// Unknown commands return false so the host can offer them elsewhere.
			switch (objPlugCommand.Cmd)
			{
				case "getimportnativeinfo":
					bHandled = true;

					// return a string with '|' separators for each file type
					// and an array list of file types
					string strFilterString = @"WINS files (*.wins;*.csv;*.prn)|*.wins;*.csv;*.prn|All files (*.*)|*.*";
					ArrayList objFileSelectInfo = new ArrayList();
					// The "WINS" tag given here is the tag ImportData checks before doing any
					// work.
					objFileSelectInfo.Add( new FileSelectInfo("WINS", resourceManager.GetString("srWINSAndSLIFileFormat"), strFilterString));
					objPlugCommand.ArgOut = objFileSelectInfo;
					break;

				case "importfile":
					ImportData(ref objPlugCommand);
					bHandled = true;
					break;
			}
			return bHandled;
		}
		
		bool IPlugBI.Support(string strAction)
		{
			// Support native file imports
			return strAction.ToLower() == "$nativeimport";
		}

		void IPlugBI.Init()
		{
			// Do any initialisation
		}

		void IPlugBI.Term()
		{
			// Close all windows and do any house keeping
		}

		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			// no windows
			return null;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get {return null;}
		}
		
		PWToolBar[] IPlugBI.ToolBars
		{
			get { return null; }
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get { return null; }
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get { return null; }
		}

		#endregion
		private bool IsXiLogFile(WINSFile objWINSFile)
		{
			// how do we know if it is an XiLog file?
			// contains 'XiLog' in the file title
			return objWINSFile.Title.ToUpper().IndexOf("XILOG") >= 0;
		}

		/// <summary>
		/// Put spaces in the channel name if required.
		/// For some file type (XiLog) the channel name like 'Pulse8' needs an extra space 'Pulse 8'
		/// </summary>
		/// <param name="objWINSFile"></param>
		/// <param name="objLoggingFunction"></param>
		private void MatchChannelStrings(WINSFile objWINSFile, LoggingFunction objLoggingFunction)
		{
			// add space after alpha characters if ending with numbers
			// Pulse9 becomes Pulse 9 else things wont be matched in database
			bool bMatchingChannelFound = false;
			// The lookup uses FullDescription, while the normalisation below edits Name. If the
			// site or channel is not found, XiLog names are normalised.
			DataBase objDatabase = m_objHost.GetAppInfo().Database as DataBase;
			PWObject objSite = objDatabase.FindObject(objLoggingFunction.SiteName, ObjectType.Site, null, false);
			if (objSite != null)
			{
				// take note of the existing channel string from the database
				PWObject objChannel = objDatabase.FindObject(objLoggingFunction.FullDescription, ObjectType.Channel, objSite, false);
			
				bMatchingChannelFound = (objChannel != null);
			}
			// if this is an xilog file perform some channel name normalisation
			if (!bMatchingChannelFound && IsXiLogFile(objWINSFile))
			{
				// insert a space before the trailing digits of the channel name
				int iX = objLoggingFunction.Name.Length;
				// Scans back over trailing digits. For "Pulse8", iX ends at 5.
				while (iX > 0 && Char.IsDigit(objLoggingFunction.Name[iX - 1])) 
					iX--;

				// A space is inserted only when the name has both letters and trailing digits and
				// no space already precedes them: "Pulse8" becomes "Pulse 8". "123", "Pulse" and
				// "Pulse 8" are left unchanged.
				if (iX > 0 && iX < objLoggingFunction.Name.Length && objLoggingFunction.Name[iX - 1] != ' ')
					objLoggingFunction.Name = objLoggingFunction.Name.Insert(iX, " ");
			}
		}

		private void ImportData(ref PlugCmd objPlugCommand)
		{
			Cursor objPreviousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// The host must pass an ImportNativeArg; its UI progress bar is required by the steps
			// below.
			ImportNativeArg objArg = (ImportNativeArg)objPlugCommand.ArgIn;
			mobjPWProgressBar = objArg.UI;
			mobjPWProgressBar.CursorBusy = true;

			// Files are read only for the tag this plugin published. For any other tag, only the
			// cursors are reset.
			if (objArg.FileSelectInfoTag == "WINS")
			{
				ArrayList objLoggingFunctions = new ArrayList();
				int iFilesRead = 0;
				int iFileNo = 0;
				// Each file has its own try, so a bad file shows a message and the loop moves to
				// the next one. Functions already added from that file's earlier channels stay in
				// the list.
				foreach (string FileName in objArg.Files)
				{
					try
					{
						if (mobjPWProgressBar.HasAborted)
							break;
						
						WINSFile objWINSFile = new WINSFile(null);
						objWINSFile.ReadFile(FileName);
						// Every reading is shifted one interval later. For example, a 00:00 start
						// with 15-minute data puts the first reading at 00:15.
						objWINSFile.ReadingsStart += objWINSFile.DataInterval;

						// Each channel yields one function for its regular readings, plus up to
						// three single-value functions for max, min and total.
						foreach (ChannelData objChannelData in objWINSFile.Channels)
						{
							LoggingFunction objLoggingFunction = new LoggingFunction();
							objLoggingFunction.SiteName = objWINSFile.SiteName;
							objLoggingFunction.Name = objChannelData.Name;
							objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
							objLoggingFunction.DataUnits = (DataUnitsType)objChannelData.Units;
							// Only megacalorie and megajoule units become power readings; every
							// other unit is instantaneous.
							objLoggingFunction.ReadingsType = (ReadingsType)GetReadingsType(objLoggingFunction.DataUnits.DataUnitsEnum);
							objLoggingFunction.DataInterval = objWINSFile.DataInterval;
							objLoggingFunction.AddLoggedDataBlock(
								objWINSFile.ReadingsStart, 
								objChannelData.DataReadings,
								objLoggingFunction.DataUnits);
							MatchChannelStrings(objWINSFile, objLoggingFunction);
							objLoggingFunctions.Add(objLoggingFunction);

							if ((objChannelData.Flags & ChannelDataFlags.Maximum) == ChannelDataFlags.Maximum)
							{
								// add a logging function for the maximum data
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
								objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.rtMaximum;
								objLoggingFunction.DataUnits = objChannelData.MaxUnits;
								// The interval spans the whole file: 900 seconds times 96 readings
								// gives 86400 seconds, one day. XiLog files then override it to
								// exactly one day anyway.
								objLoggingFunction.DataInterval = TimeSpan.FromSeconds(objWINSFile.DataInterval.TotalSeconds * objChannelData.DataReadings.Count);

								// maximum time specific to XiLog format WINS
								DateTime dtMaxTime = objWINSFile.ReadingsStart;
								if (IsXiLogFile(objWINSFile))
								{
									if (objWINSFile.ReadingsStart.Hour > 0 ||
										objWINSFile.ReadingsStart.Minute > 0 || 
										objWINSFile.ReadingsStart.Second > 0)
									{
										// Drops the time of day from the already shifted start, so
										// 00:15 on a given day becomes midnight of that day.
										dtMaxTime = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}	
									// reset interval to 1 day
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}
								// The single maximum value is stored as a one-element block at
								// that timestamp.
								ArrayList objList = new ArrayList();
								objList.Add(objChannelData.Max);
								objLoggingFunction.AddLoggedDataBlock(dtMaxTime, objList, objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctions.Add(objLoggingFunction);
							}

							if ((objChannelData.Flags & ChannelDataFlags.Minimum) == ChannelDataFlags.Minimum)
							{
								// add a logging function for the Minimum data
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
								objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.rtMinimum;
								objLoggingFunction.DataUnits = objChannelData.MinUnits;
								objLoggingFunction.DataInterval = TimeSpan.FromSeconds(objWINSFile.DataInterval.TotalSeconds * objChannelData.DataReadings.Count);

								// minimum time specific to XiLog format WINS
								DateTime dtMinTime = objWINSFile.ReadingsStart;
								if (IsXiLogFile(objWINSFile))
								{
									if (objWINSFile.ReadingsStart.Hour > 0 ||
										objWINSFile.ReadingsStart.Minute > 0 || 
										objWINSFile.ReadingsStart.Second > 0)
									{
										dtMinTime = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}	
									// reset interval to 1 day
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}

								ArrayList objList = new ArrayList();
								objList.Add(objChannelData.Min);
								objLoggingFunction.AddLoggedDataBlock(dtMinTime, objList, objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctions.Add(objLoggingFunction);
							}

							if ((objChannelData.Flags & ChannelDataFlags.Total) == ChannelDataFlags.Total)
							{
								// add a logging function for the Total (flow) data
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;

								// total time specific to XiLog format WINS
								DateTime dtTotalTime = objWINSFile.ReadingsStart;
								// Totals are supported only for XiLog files, where they are stored
								// as partial totals on a daily interval.
								if (IsXiLogFile(objWINSFile))
								{
									objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.rtPartialTotal;

									if (objWINSFile.ReadingsStart.Hour > 0 ||
										objWINSFile.ReadingsStart.Minute > 0 || 
										objWINSFile.ReadingsStart.Second > 0)
									{
										dtTotalTime = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}	
									// reset interval to 1 day
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}
								else
								{
									// Any other file with a total flag is rejected here. The
									// per-file catch reports it, and the file is not counted as
									// read.
									throw new ImportWINSException("Unable to determine flow total type - " + FileName);								
								}
								
								objLoggingFunction.DataUnits = objChannelData.TotalUnits;
								ArrayList objList = new ArrayList();
								objList.Add(objChannelData.Total);
								objLoggingFunction.AddLoggedDataBlock(dtTotalTime, objList, objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctions.Add(objLoggingFunction);
							}
						}

						// Both counters advance only for files read without an exception.
						iFileNo++;
						iFilesRead++;
						// Reading fills 0 to 50 percent with integer division; for example, 2 of 3
						// files gives 33.
						mobjPWProgressBar.Progress = (iFileNo * 50) / objArg.Files.Length;
						mobjPWProgressBar.Service();
					}
					catch (Exception ex)
					{
						// The message names the failing file. Because the box is modeless, the
						// import continues without waiting.
						ModelessMessageBox.Show(FileName + "\n" + ex.Message, "WINS Import");
					}
				}

				iFileNo = 0;
				// Saving happens only after every file has been read. An abort stops it between
				// functions, and functions already saved remain in the database.
				foreach (LoggingFunction objLoggingFunction in objLoggingFunctions)
				{
					if (mobjPWProgressBar.HasAborted)
						break;
					// Each function goes to the host's DataBase component with the saveloggeddata
					// command; this plugin never writes to the database directly.
					PlugCmd objPlugCmd = new PlugCmd(this, "DataBase", "saveloggeddata", objLoggingFunction);
					m_objHost.Execute(objPlugCmd);
					iFileNo++;

					// Saving fills 50 to 100 percent. An empty list skips the loop, so there is no
					// division by zero.
					mobjPWProgressBar.Progress = (iFileNo * 50) / objLoggingFunctions.Count + 50;
				}
				// Reports the number of files read successfully, not the number of functions
				// saved.
				objPlugCommand.ArgOut = iFilesRead;
			}
			// The previous cursor and the busy state are restored for every tag.
			Cursor.Current = objPreviousCursor;
			mobjPWProgressBar.CursorBusy = false;
		}

		private ReadingsTypeEnum GetReadingsType(DataUnitsEnum a_enDataUnitsEnum)
		{
			// special handling of power is required
			ReadingsTypeEnum enReadingsTypeEnum = ReadingsTypeEnum.rtInstantaneous;
			
			// Returns instantaneous unless the units are megacalories or megajoules, which map to
			// power; the remaining listed units fall through to the default.
			switch (a_enDataUnitsEnum)
			{
				case DataUnitsEnum.duMCal:
				case DataUnitsEnum.duMJoules:
					enReadingsTypeEnum = ReadingsTypeEnum.rtPower;
					break;
				// implemented for completeness
				case DataUnitsEnum.duItems:
				case DataUnitsEnum.duMilliVolts:
				case DataUnitsEnum.duVolts:
				case DataUnitsEnum.duAmps:
				case DataUnitsEnum.duMilliAmps:
				case DataUnitsEnum.duCelcius:
				case DataUnitsEnum.duFahrenheit:
				case DataUnitsEnum.duBytes:
				case DataUnitsEnum.duNone:
				default:
					break;
			}
			return enReadingsTypeEnum;
		}
	}
}
