/*
 * Reads an ElectroForce text results file into a ResultsFileELF. The file starts with a header: a
 * format number, a column spec, the point count, the column count, one line per variable, then
 * key/value metadata. Whitespace-separated data rows follow. LoadFile wraps the read in a
 * transaction and finishes the object only when readFile set bReadSuccess; otherwise it returns
 * null. readFile parses the header and hands the rows to readSingleZone or readMultiZone, which
 * share the instance fields iPoints and iColCnt and raise ProgressChanged. Header and data lines
 * go through readNextLine, which drops '#' comments and blank lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;

using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
	public class ELFResultsLoader
	{
		#region private data
		/// <summary>
		/// Set true only at the very end of a complete read in readFile. It, iPoints and iColCnt
		/// are per-instance state carried across one load, so two loads on the same instance at
		/// once would overwrite each other.
		/// </summary>
		private bool bReadSuccess;
		/// <summary>
		/// Data row count from the header; both readers loop this many times, and the progress
		/// percentage divides by it.
		/// </summary>
		private int iPoints;
		/// <summary>
		/// Column count from the header; a data row is accepted only if it splits into exactly this
		/// many fields.
		/// </summary>
		private int iColCnt;
		/// <summary>
		/// Replaced by buildMetaData on each read; LoadFile passes it to SetSample only after a
		/// successful read.
		/// </summary>
		private ElectroForceMetaHelper metaHelp = new ElectroForceMetaHelper();
		private readonly char[] splitChars = new char[] { ' ', '\t' };
		#endregion private data

		#region public methods
		/// <summary>
		/// Returns null when version 0 is rejected, when the column count is not positive, or when
		/// the header ends early. The ramp type, sample, zone names and object backups are set only
		/// on success.
		/// </summary>
		public ResultsFile LoadFile(string fileName, IFastSerializationLog log)
		{
			ResultsFileELF returnObj = new ResultsFileELF();
			using (Transaction tr = Transaction.On(returnObj))
			{
				readFile(returnObj, fileName, log);
				if (bReadSuccess)
				{
						returnObj.SetProcRampType();
						returnObj.SetSample(metaHelp);
						returnObj.SetZoneNames();
						returnObj.BackupObjects();

						
				}
			}

			// Logs the zone count even when the read failed and null is about to be returned.
			Trace.WriteLine("LoadFile() return ReadZones: " + returnObj.Count.ToString());

			return bReadSuccess ? returnObj : null;
		}
		#endregion public methods

		#region Events
		public event EventHandler<ProgressChangeEventArgs> ProgressChanged;
		private void onUpdateProgress(int value)
		{

			// Copying the delegate to a local before the null check stops a handler removed on
			// another thread from causing a call through null. Values are reported on a 0 to 100
			// scale.
			EventHandler<ProgressChangeEventArgs> progEvent = ProgressChanged;
			if (progEvent != null)
			{
				progEvent(this, new ProgressChangeEventArgs(0, 100, value));
			}
		}
		#endregion Events

		#region private methods
		private void readFile(ResultsFileELF rf, string fileName, IFastSerializationLog log)
		{
			bReadSuccess = false;


			// Code page 1252 is the Windows Western European encoding. The using disposes the
			// reader on every exit, including exceptions the catch below does not handle.
			using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(1252)))
			{
				try
				{
					int iFormat = readIntLine(sr);//format file to determine behavior
					if (iFormat == 0)
					{
						//iFormat 0 could only appear if we renamed the file to have a .csv extension.
						//There have been no files at this .csv extension so we should never see 0 anymore
						//By always reporting an error we can remove some older code that supported this format.
						MainAppNotify.NotifyDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Warning, 10000, "Version 0 Electroforce files are no longer supported.");

						log.Add("Version 0 Electroforce files are no longer supported.", FastSerializationLogEventType.Error, rf);
						return;
					}

					// The spec packs two two-digit, 1-based column numbers. "0305" sets the X
					// variable to column 3 and the zone column to 5, making the file multi-zone.
					// "01" or "0100" keeps a single zone, and a spec shorter than 2 characters
					// leaves X at column 1.
					string strColumns = readNextLine(sr);
					int iXvarCol = 1;
					if (strColumns.Length >= 2)
						int.TryParse(strColumns.Substring(0, 2), out iXvarCol);
					int iZoneCol = 0;
					if (strColumns.Length >= 4)
						int.TryParse(strColumns.Substring(2, 2), out iZoneCol);
					bool multiZone = iZoneCol != 0;
					rf.IsMultiZone = multiZone;

					iPoints = readIntLine(sr);
					iColCnt = readIntLine(sr);
					// A column count of zero or less skips everything below, so bReadSuccess stays
					// false and LoadFile returns null.
					if (iColCnt > 0)
					{
						rf.ColumnCount = iColCnt;

						List<VariableParser> varList = buildVariableList(iColCnt, sr);
						rf.VariableList = varList;
						// The column numbers are 1-based, so X column 3 selects varList[2]; the
						// zone column picks InnerVariable the same way.
						rf.XVariable = varList[iXvarCol - 1].VarId;
						if (iZoneCol != 0)
						{
							rf.InnerVariable = varList[iZoneCol - 1].VarId;
						}

						int iMetaCnt = readIntLine(sr);
						metaHelp = buildMetaData(iMetaCnt, sr);

						//Important, this depends on the variables and meta data being successfully processed.
						//so this object should only be created after those operations are done.
						IElectroForceGeometry geom = new ElectroForceClampGeometry(this.metaHelp);
						rf.Geometry = geom;

						string strTmp;
						DateTime dtTmp;
						// The run time is set only when the metadata key exists and its value
						// parses as a date.
						if (this.metaHelp.TryGetMetaValue("Time of test initiation", out strTmp) && DateTime.TryParse(strTmp, out dtTmp))
							rf.RunDateTime = dtTmp;

						rf.MetadataPairCount = iMetaCnt;

						if (!multiZone)
						{
							readSingleZone(rf, sr, varList);
						}
						else
						{
							readMultiZone(rf, sr, varList);
						}

						//the strain and stress columns are posted already, as a way to tell the 
						//shared results handling that they are already posted.  It is not a confused
						//setup, they are actually mislabeled.

						foreach (ResultsZone zone in rf)
						{
							ResultsMatrix matrix = zone.Matrix;
							// Runs once per zone after all raw rows are stored, so the backup
							// taken last covers every point in the zone.
							matrix.AddAvailableCalculatedVariables();
							if (matrix.ContainsVariable(RheologyVariableConstants.StrainConstant))
								matrix.SetColumnHiddenFromUser(RheologyVariableConstants.StrainConstant, true);
							if (matrix.ContainsVariable(RheologyVariableConstants.StressConstant))
								matrix.SetColumnHiddenFromUser(RheologyVariableConstants.StressConstant, true);
							zone.BackupPoints(0, matrix.PointCount, false);
						}


						string strLiveFlag;
						// Any value other than "1", including a missing key, leaves the file not
						// live. A live file keeps the header point count and starts watching the
						// file on disk.
						metaHelp.TryGetMetaValue("File Live Flag", out strLiveFlag);
						int iTmp;
						int.TryParse(strLiveFlag, out iTmp);
						rf.IsLive = iTmp == 1;
						if (rf.IsLive)
						{
							rf.FilePointCount = iPoints;
							rf.InitializeFileWatcher(fileName);
						}

						bReadSuccess = true;
					}
					return;
				}
				catch (ArgumentNullException ae)
				{
					// readIntLine throws this exception at end of stream, so a truncated header
					// ends here with bReadSuccess still false.
					Trace.WriteLine("Unexpected End of file: " + ae.Message);
					return;
				}
			}	/* End file operation.*/
		}

		/// <summary>
		/// Reads all rows into the one zone's matrix, scaling each value by its column's factor and
		/// skipping columns whose variable was not recognized.
		/// </summary>
		private void readSingleZone(ResultsFileELF rf, StreamReader sr, List<VariableParser> varList)
		{
			// One factor per file column, indexed the same way as vlIndices.
			List<double> scaleFactors = this.scaleFactors(varList);

			List<int> vlIndices = addZone(rf, varList);
			rf.VariableIndexList = vlIndices;
			rf.ScaleFactors = scaleFactors;
			if (iPoints > 0)
			{
				ResultsMatrix matrix = rf[0].Matrix;
				using (Transaction tr = Transaction.On(matrix))
				{
					// Rows are allocated up front for the header count. Lines rejected by
					// readDataLine are skipped without advancing iRead, and PointCount is cut back
					// after the loop: 500 expected with 3 rejected lines leaves 497 rows.
					matrix.AddPoint(iPoints);
					int iRead = 0;
					double[] dTmp = new double[iColCnt];
					for (int point = 0; point < iPoints; point++)
					{
						if (readDataLine(iColCnt, dTmp, sr))
						{
							for (int iColPos = 0; iColPos < iColCnt; iColPos++)
							{
								if (vlIndices[iColPos] != -1)
								{
									matrix.SetValue(vlIndices[iColPos], iRead, scaleFactors[iColPos] * dTmp[iColPos], FromExperiment.True);
								}
							}
							iRead++;
						}
						// Every line consumed counts toward progress, accepted or not; with 400
						// points the 200th line reports 100*200/400 = 50.
						onUpdateProgress(100 * (point + 1) / iPoints);
					}

					if (iRead < iPoints)
					{
					    Trace.WriteLine("Point count mismatch: " +
							iPoints.ToString() + " expected " + iRead.ToString() + " read ");
					    matrix.PointCount = iRead;
					}
				}
			}
		}

		/// <summary>
		/// Splits the rows into zones by the value in the ZoneIndex variable column. A new zone
		/// starts whenever that value differs from the previous accepted row.
		/// </summary>
		private void readMultiZone(ResultsFileELF rf, StreamReader sr, List<VariableParser> varList)
		{
			List<double> scaleFactors = this.scaleFactors(varList);
			rf.ScaleFactors = scaleFactors;

			List<int> vlIndices = addZone(rf, varList);
			rf.VariableIndexList = vlIndices;

			ResultsMatrix matrix = rf[0].Matrix;
			int thisZone = -1;
			// Found from the variable list, not from the zone number in the column spec. With no
			// ZoneIndex variable every row counts as zone 1, so all data stays in the first zone.
			int zoneCol = seriesIndex(varList);
			rf.ZoneIdIndex = zoneCol;
			double[] data = new double[iColCnt];
			int rowThisZone = 0;
			for (int i = 0; i < iPoints; i++)
			{
				if (readDataLine(iColCnt, data, sr))
				{
					int iZone = zoneCol != -1 ? (int)data[zoneCol] : 1;
					if (thisZone == -1)
						thisZone = iZone;

					// Only consecutive runs form a zone: zone values 1,1,2,2,1 give three zones,
					// and the last 1 does not go back into the first. The first zone's column
					// mapping is reused, since each new zone is built from the same variable list
					// in the same order.
					if (iZone != thisZone)
					{
						thisZone = iZone;
						addZone(rf, varList);
						matrix = rf[rf.Count - 1].Matrix;
						rowThisZone = 0;
					}
					// Each accepted row gets its own transaction and one new point. Nothing is
					// allocated ahead, so no trimming is needed afterwards.
					using (Transaction tr = Transaction.On(matrix))
					{
						matrix.AddPoint();
						for (int iColPos = 0; iColPos < iColCnt; iColPos++)
						{
							if (vlIndices[iColPos] != -1)
							{
								matrix.SetValue(vlIndices[iColPos], rowThisZone, scaleFactors[iColPos] * data[iColPos], FromExperiment.True);
							}
						}
						rowThisZone++;
					}
				}
				onUpdateProgress(100 * (i + 1) / iPoints);
			}
		}

		/// <summary>
		/// Names the zone from the count after adding it, so the first zone is "Zone Index1".
		/// </summary>
		private List<int> addZone(ResultsFileELF rf, List<VariableParser> varList)
		{
			ResultsZone rz = rf.AddZone();
			List<int> lifIndices = addVariables(rz, varList);
			rz.Name = "Zone Index" + rf.Count.ToString();
			return lifIndices;
		}

		/// <summary>
		/// Returns the position of the first ZoneIndex variable, or -1 when the list has none.
		/// </summary>
		private int seriesIndex(List<VariableParser> varList)
		{
			for (int iTest = 0; iTest < varList.Count; iTest++)
			{
				if (varList[iTest].VarId == RheologyVariableConstants.ZoneIndex)
				{
					return iTest;
				}
			}
			return -1;
		}

		private List<VariableParser> buildVariableList(int iCnt, StreamReader sr)
		{
			List<VariableParser> newVarList = new List<VariableParser>();
			// The body runs before the count check, so at least one line is read; readFile calls
			// this only with a positive count.
			do
			{
				string strLine = readNextLine(sr);
				VariableParser newVar = new VariableParser(strLine);
				newVarList.Add(newVar);
			} while (newVarList.Count < iCnt);

			return newVarList;
		}

		private ElectroForceMetaHelper buildMetaData(int iMetaCnt, StreamReader sr)
		{
			ElectroForceMetaHelper rv = new ElectroForceMetaHelper();
			// Each pair takes two lines, key first. The body runs before the count check, so at
			// least one pair is read even when iMetaCnt is zero.
			do
			{
				string strKey = readNextLine(sr);
				string strValue = readNextLine(sr);
				rv.Add(strKey, strValue);
			} while (rv.Count < iMetaCnt);
            return rv;
		}

	    private bool readDataLine(int iCnt, double[] rv, StreamReader sr)
	    {
			bool rbNext = false;
			string strLine = readNextLine(sr);
			
			// Filling with NaN first means a rejected line, or the end of the stream, leaves no
			// values from the previous row.
			for (int i = 0; i < iCnt; i++)
			{
				rv[i] = double.NaN;
			}

			if (strLine != null)
			{
				string[] strNumber = strLine.Split(this.splitChars, StringSplitOptions.RemoveEmptyEntries);
				// An accepted row with a field that will not parse keeps that field as NaN.
				// Parsing uses the current culture.
				if (strNumber.Length == iCnt)
				{
					for (int i = 0; i < iCnt; i++)
					{
						double parsed;
						rv[i] = double.TryParse(strNumber[i], out parsed) ? parsed : double.NaN;
					}
					rbNext = true;
				}
			}

			
			return rbNext;
	    }

		/// <summary>
		/// This method returns a non null string that contains data
		/// </summary>
		/// <param name="sr">input stream</param>
		/// <returns>returns a non null string that has one or more non white space characters in it</returns>
		private string readNextLine(StreamReader sr)
		{
			CheckParameter.ForNull(sr, null);
			string strLine = null;
			bool commentLine = false;
			do
			{
				strLine = sr.ReadLine();
				if (strLine != null)
				{
					// A '#' anywhere ends the usable text: "1.5 # note" yields "1.5", while "  #
					// note" trims to empty and is skipped like a blank line. At end of stream the
					// loop stops and null is returned.
					int iCommentStart = strLine.IndexOf('#');
					commentLine = iCommentStart == 0;
					if (iCommentStart != -1)
						strLine = strLine.Substring(0, iCommentStart);
					strLine = strLine.Trim();
				}
			} while (strLine != null && (commentLine || strLine.Length == 0));
			return strLine;
		}

		private int readIntLine(StreamReader sr)
		{
			string strLine = readNextLine(sr);
			if (strLine == null)
				throw new ArgumentNullException("readIntLine encountered EOF");

			int returnVar;
			int.TryParse(strLine, out returnVar);
			return returnVar;
		}

		private double readDoubleLine(StreamReader sr)
		{
			// Unlike readIntLine, this takes the raw line, so comments and blank lines are not
			// skipped; unparsable text yields 0.
			string strLine = sr.ReadLine();
			if (strLine == null)
				throw new ArgumentNullException("readDoubleLine encountered EOF");
			double returnVar;
			double.TryParse(strLine, out returnVar);
			return returnVar;
		}

		/// <summary>
		/// creates and populates variables in results zone according to the collection of variables.  
		/// </summary>
		/// <param name="rz"></param>
		/// <param name="vp"></param>
		/// <returns>the return is a list of ids of columns added to the matrix.  The returned list will
		///		therefore be the same size as the input list</returns>
		private List<int> addVariables(ResultsZone rz, List<VariableParser> vp)
		{
			List<int> lifRawIndexInFile = new List<int>();
			ResultsMatrix matrix = rz.Matrix;
			for (int iTest = 0; iTest < vp.Count; iTest++)
			{
				VariableParser curVar = vp[iTest];
				// An unrecognized variable gets -1, so the list stays aligned with the file
				// columns and the readers skip those values.
				if (curVar.Found)
				{
					int iCol = matrix.AddVariable(curVar.VarId);
					lifRawIndexInFile.Add(iCol);
				}
				else
					lifRawIndexInFile.Add(-1);
			}

			return lifRawIndexInFile;
		}

		/// <summary>
		/// collects the scale factors from a variable parser list, given in order
		/// </summary>
		/// <param name="vp">The list of variables to extract the scale factors from</param>
		/// <returns></returns>
		private List<double> scaleFactors(List<VariableParser> vp)
		{
			List<double> lidRawScaleFactors = new List<double>();
			for (int iTest = 0; iTest < vp.Count; iTest++)
			{
				VariableParser curVar = vp[iTest];
				// A factor is collected for every variable, found or not, so the list lines up
				// with the file columns.
				double dSf = ElectroForceOscDictionary.Instance.GetScaleFactor(curVar.VarId);
				lidRawScaleFactors.Add(dSf);
			}

			return lidRawScaleFactors;
		}
		#endregion private methods
	}
}
