using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.InstrumentElectroForce.Geometry;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.InstrumentElectroForce
{
    /// <summary>
    /// Serves as the ElectroForce results file, and also supplies sample and geometry parameters
    /// through the two parameter interfaces.
    /// </summary>
    public class ResultsFileELF : ResultsFile, IExperimentSampleParameters, IExperimentGeometryParameters
    {
        #region Constructors and Initialization

        public ResultsFileELF()
        {
            ElectroForceVariablesLoader.Instance.EnsureLoaded();

            InstrumentType = InstrumentType.ElectroForce;
        }

        /// <summary>
        /// Chooses each zone's ramp type in setProcRampType; Guid.Empty gives a time ramp.
        /// </summary>
        internal Guid XVariable { get; set; }

        /// <summary>
        /// When a zone's matrix holds this variable, setZoneName adds that variable's average to
        /// the zone name.
        /// </summary>
        internal Guid InnerVariable { get; set; }

        /// <summary>
        /// Geometry is cast with "as", so a geometry that isn't IElectroForceGeometry reaches the
        /// calculator as null.
        /// </summary>
        public override ResultsMatrixCalculator CreateCalculator(ResultsMatrix matrix)
        {
            return new ElectroForceMatrixCalculator(matrix, Geometry as IElectroForceGeometry);
        }
        #endregion


        #region Live File Handling

        /// <summary>
        /// The watcher and the timer exist only from InitializeFileWatcher until CleanUpMonitors
        /// sets both back to null.
        /// </summary>
        private FileSystemWatcher _fileWatcher;
        private Timer _timeOutMonitor;
        /// <summary>
        /// Compared with metadata keys without regard to case, both when reading the live status
        /// and when rewriting it.
        /// </summary>
        private const string _fileLiveFlagKey = "File Live Flag";
        /// <summary>
        /// Kept for the timeout rewrite, since the timer's event carries no path.
        /// </summary>
        private string _efdFilePath;
        /// <summary>
        /// Spaces and tabs both separate columns, and empty entries are dropped, so a run of
        /// separators counts as one.
        /// </summary>
        private readonly char[] splitCharacters = new[] { ' ', '\t' };


        /// <summary>
        /// Result of one parse: whether the file is still live, and the raw text lines of the
        /// points added since the last sync.
        /// </summary>
        public class EsgFileChanges
        {
            public bool KeepAlive { get; set; }
            public List<string> NewDataPoints { get; set; }
        }


        /// <summary>
        /// Whether this datafile is being actively written into by an ESG2 test.
        /// </summary>
        public bool IsLive { get; internal set; }

        /// <summary>
        /// Entries marked Found give the variables added to each zone that is created during a
        /// multi-zone sync.
        /// </summary>
        internal List<VariableParser> VariableList { get; set; }

        /// <summary>
        /// One multiplier per file column, applied to the raw value before it is stored.
        /// </summary>
        public List<Double> ScaleFactors { get; internal set; }

        /// <summary>
        /// Per file column, the matrix variable index to fill; -1 means that column is not stored.
        /// </summary>
        public List<int> VariableIndexList { get; internal set; }

        /// <summary>
        /// Number of points already taken from the file; the header count minus this gives the
        /// number of new lines to read.
        /// </summary>
        public int FilePointCount { get; internal set; }

        public bool IsMultiZone { get; internal set; }

        public int ColumnCount { get; internal set; }
        /// <summary>
        /// Column holding the zone number of each point; -1 puts every point in zone number 1.
        /// </summary>
        public int ZoneIdIndex { get; internal set; }
        /// <summary>
        /// Expected number of metadata key/value pairs; it bounds the metadata loops even when the
        /// file states a different count.
        /// </summary>
        public int MetadataPairCount { get; internal set; }

        #region External API

        /// <summary>
        /// Watches only last-write changes on this one file name in its directory. The handlers run
        /// on background threads, so a change and a timeout can overlap. This method does not set
        /// IsLive, and changes are synced only while IsLive is true.
        /// </summary>
        public void InitializeFileWatcher(string filename)
        {
            _efdFilePath = filename;

            _fileWatcher = new FileSystemWatcher();
            _fileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            _fileWatcher.Changed += ResultsFileChanged;

            _fileWatcher.Path = Path.GetDirectoryName(filename);
            _fileWatcher.Filter = Path.GetFileName(filename);

            _fileWatcher.EnableRaisingEvents = true;

            _timeOutMonitor = new Timer();
            _timeOutMonitor.Interval = 600000; //10 minutes
            _timeOutMonitor.Elapsed += FileWatcherTimeout;
            _timeOutMonitor.Start();
        }

        #endregion


        #region File Update Process

        /// <summary>
        /// Handles one change event: stops the timeout, reports the change, waits briefly, then
        /// syncs under the file's lock.
        /// </summary>
        private void ResultsFileChanged(object sender, FileSystemEventArgs e)
        {
            // The timeout is stopped while a change is handled and started again only when the
            // file is still live, so ten minutes count from the last change processed. A change
            // that arrives after the run ended finds no timer and is not synced.
            _timeOutMonitor?.Stop();

            string filePath = e.FullPath;


            MainAppNotify.NotifyNoDialog(
                NotificationLevel.Info,
                (ushort)ResultsFileNotificationCodes.LiveFileChanged,
                $"Updates found for {filePath}. Previous point count: {FilePointCount}.");

            //It seems that trying to input/output whilst the Notify call is underway causes an unhandled
            //exception in the Windows Forms layer (LocalDataStoreSlot).
            System.Threading.Thread.Sleep(50);

            // One write can raise several change events at once; one sync at a time keeps a
            // second one from adding the same points again.
            lock (Key)
            {
                // After a run ends by flag or timeout, IsLive is false, so change events still
                // queued do nothing.
                if (IsLive)
                {
                    TryToSyncFileChanges(filePath);
                }
            }
        }

        /// <summary>
        /// Any exception from the sync, such as a short data line in ParseRawPoint, is reported
        /// instead of leaving the watcher's event thread.
        /// </summary>
        private void TryToSyncFileChanges(string filePath)
        {
            try
            {
                SyncFileChanges(filePath);
            }
            catch (Exception e)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Error,
                    (ushort)ResultsFileNotificationCodes.GeneralFailure,
                    "Failed to sync changes for " + filePath + ".",
                    e);
            }
        }

        /// <summary>
        /// Reads the new points, adds them, and then either restarts the timeout or ends the run,
        /// depending on the live flag.
        /// </summary>
        private void SyncFileChanges(string filePath)
        {
            Stream efdStream = OpenEfdFileStream(filePath);

            // If the file is locked the sync is dropped and the timer is started again, so the run
            // ends with the next change event or the timeout.
            if (efdStream == Stream.Null)
            {
                _timeOutMonitor.Start();
                return;
            }

            // ParseFileChanges disposes the stream whatever happens.
            EsgFileChanges changes = ParseFileChanges(efdStream, FilePointCount);

            bool keepAlive                  = changes.KeepAlive;
            List<string> rawNewDataPoints   = changes.NewDataPoints;

            // With no new lines the matrices are left alone, but the live flag is still acted on
            // below.
            if (rawNewDataPoints.Any())
            {
                using (Transaction.On(this))
                {
                    if (IsMultiZone)
                    {
                        // In AddPointsMultiZone, points whose zone number is not beyond the
                        // current zone count go into this last zone; only higher numbers create
                        // new zones.
                        ResultsZone lastZone = this[Count - 1];
                        AddPointsMultiZone(lastZone, ZoneIdIndex, rawNewDataPoints, ColumnCount, ScaleFactors, VariableIndexList, VariableList);
                    }
                    else
                    {
                        ResultsZone zone = this[0];
                        var parsedPointBatch = rawNewDataPoints.Select(l => ParseRawPoint(l, ColumnCount));
                        AddPointsSingleZone(zone, parsedPointBatch.ToList(), ColumnCount, ScaleFactors, VariableIndexList);
                    }
                    // Every zone is renamed, because a name can include an average that the new
                    // points change.
                    SetZoneNames();

                    // The count advances only once the points have been added, so the next sync
                    // starts after them.
                    FilePointCount += rawNewDataPoints.Count;
                }
            }

            // A flag other than 1 ends the run right after this batch; any other outcome restarts
            // the timer for another ten minutes.
            if (!keepAlive)
            {
                IsLive = false;
                CleanUpMonitors();
                Doc.EndRun(true);
            }
            else
            {
                _timeOutMonitor.Start();
            }
        }

        /// <summary>
        /// Disposes the monitors first, so the flag rewrite below, which is itself a file write,
        /// raises no change event that could start a sync. Then the live flag is set to 0 in the
        /// file and the run ends.
        /// </summary>
        private void FileWatcherTimeout(object sender, ElapsedEventArgs e)
        {
            CleanUpMonitors();
            WriteLiveFlagOnTimeout();

            IsLive = false;
            Doc.EndRun(true);
        }

        /// <summary>
        /// Returns Stream.Null instead of throwing on an IOException, and callers test for it. With
        /// the default FileShare.Read the open fails while another process holds the file open for
        /// writing, which ends in the IOException branch. Other exception types still propagate.
        /// </summary>
        private Stream OpenEfdFileStream(string filePath, FileAccess fileAccess = FileAccess.Read, FileShare fileShare = FileShare.Read)
        {
            try
            {
                return new FileStream(filePath, FileMode.Open, fileAccess, fileShare);
            }
            catch (IOException e)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Error,
                    (ushort)ResultsFileNotificationCodes.GeneralFailure,
                    $"Failed to gain access to {filePath}. Access type: {fileAccess}. Share type: {fileShare}.",
                    e);

                return Stream.Null;
            }
        }

        #endregion


        #region File Parsing

        /// <summary>
        /// The extract steps consume lines in file order: three header lines, the unit line, the
        /// column titles, a separator, the metadata count and the pairs. The order can't change.
        /// New lines are then found by seeking back from the end, so the reader's position after
        /// the metadata doesn't matter. A missing point count gives no new points, but the live
        /// status is still returned.
        /// </summary>
        private EsgFileChanges ParseFileChanges(Stream fileStream, int oldPointCount)
        {
            using (fileStream)
            using (var sr = new StreamReader(fileStream))
            {
                int? currentPointCount      = ExtractPointCount(sr);
                // Uses the stored column count, so the file's column layout must not change while
                // it is live.
                AdvanceStreamToMetadata(sr, this.ColumnCount);
                bool keepAlive              = ExtractLiveStatus(sr, MetadataPairCount);
                var newDataPoints           = ExtractNewPointLines(sr, currentPointCount, oldPointCount);

                return new EsgFileChanges()
                {
                    KeepAlive = keepAlive,
                    NewDataPoints = newDataPoints
                };
            }
        }

        /// <summary>
        /// Parses every line, groups the points by the integer value of the zone id column, and
        /// handles the groups in ascending order. For example, with Count 2 and ids 2,2,3,3, the
        /// two id-2 points join the last zone. Group 3 is above 2, so one zone is inserted with the
        /// found variables and receives both id-3 points. Each group that is above the current
        /// count inserts exactly one zone at the end.
        /// </summary>
        private void AddPointsMultiZone(ResultsZone resultsZone,
            int zoneIdIndex,
            List<string> rawPointLines,
            int columnCount,
            List<Double> scaleList,
            List<int> variableIndices,
            List<VariableParser> variableList)
        {
            var parsedPointsGroupedByZone = rawPointLines.Select((string l) => ParseRawPoint(l, columnCount))
                .GroupBy((IList<double> data) => (zoneIdIndex != -1) ? (int)data[zoneIdIndex] : 1).OrderBy(g => g.Key);

            int numberOfNewZones = 0;
            foreach (var group in parsedPointsGroupedByZone)
            {
                int curZoneCount = Count;
                int incomingZoneNumber = group.Key;

                if (incomingZoneNumber > curZoneCount)
                {
                    numberOfNewZones++;

                    // New zones get the same advanced procedure and ramp type rules as the
                    // existing ones.
                    ResultsZone resultsZoneTemp = InsertZone(Count, ProcedureType.Advanced);
                    this.setProcRampType(resultsZoneTemp);
                    ResultsMatrix matrix = resultsZoneTemp.Matrix;

                    for (int j = 0; j < variableList.Count; j++)
                    {
                        VariableParser varparser = variableList[j];
                        if (varparser.Found)
                        {
                            matrix.AddVariable(varparser.VarId);
                        }
                    }
                    this.setZoneName(resultsZoneTemp);
                    // Later groups have higher keys, so they either go into this new zone or
                    // create another one.
                    resultsZone = resultsZoneTemp;
                }

                AddPointsSingleZone(resultsZone,
                    group.ToList(),
                    columnCount,
                    scaleList,
                    variableIndices);
            }

            //Post processing for newly added zones.
            for (int i = Count - numberOfNewZones; i < Count; i++)
            {
                ResultsZone newZone = this[i];
                newZone.Matrix.AddAvailableCalculatedVariables();
                if (newZone.Matrix.ContainsVariable(RheologyVariableConstants.StrainConstant))
                {
                    newZone.Matrix.SetColumnHiddenFromUser(RheologyVariableConstants.StrainConstant, true);
                }
                if (newZone.Matrix.ContainsVariable(RheologyVariableConstants.StressConstant))
                {
                    newZone.Matrix.SetColumnHiddenFromUser(RheologyVariableConstants.StressConstant, true);
                }

                newZone.BackupPoints(0, newZone.Matrix.PointCount, false);
            }
        }

        /// <summary>
        /// Appends the batch after the matrix's existing points. For each mapped column it stores
        /// scale times raw value; for example, scale 0.001 and raw 2500 store 2.5. Columns mapped
        /// to -1 are skipped. columnCount must not exceed the lengths of variableIndices, scaleList
        /// or any point.
        /// </summary>
        private void AddPointsSingleZone(ResultsZone resultsZone, IList<IList<double>> pointBatch, int columnCount, List<Double> scaleList, List<int> variableIndices)
        {
            ResultsMatrix resultsMatrix = resultsZone.Matrix;
            int nextPointIndex = resultsMatrix.PointCount;

            //Add/alter points in the points collection according to the results file.
            using (Transaction.On(resultsMatrix))
            {
                // Room for the whole batch is made at once, so point indices run from the old
                // PointCount upward.
                resultsMatrix.AddPoint(pointBatch.Count);
                for (int i = 0; i < pointBatch.Count; i++)
                {
                    IList<double> dataBlock = pointBatch[i];
                    int currentPointIndex = nextPointIndex + i;

                    for (int colIndex = 0; colIndex < columnCount; colIndex++)
                    {
                        int variableIndex = variableIndices[colIndex];

                        if (variableIndex != -1)
                        {
                            resultsMatrix.SetValue(variableIndex, currentPointIndex, scaleList[colIndex] * dataBlock[colIndex], FromExperiment.True);
                        }
                    }

                    // Each point is backed up as soon as its values are set.
                    resultsZone.BackupPoint(currentPointIndex);
                }
            }

        }

        /// <summary>
        /// Safe to call repeatedly, because each monitor is set to null after disposal. It is
        /// reached from the end of a sync, from the timeout and from Dispose.
        /// </summary>
        private void CleanUpMonitors()
        {
            if (_fileWatcher != null)
            {
                _fileWatcher.EnableRaisingEvents = false;
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }

            if (_timeOutMonitor != null)
            {
                _timeOutMonitor.Close();
                _timeOutMonitor.Dispose();
                _timeOutMonitor = null;
            }
        }

        /// <summary>
        /// Reads the header lines as text in the same order as the parse path, but replaces the
        /// live flag's value with "0". Here a key must match the whole line. Returns null when no
        /// live flag key is found, and the caller then abandons the rewrite.
        /// </summary>
        private List<string> ReadEfdHeader(StreamReader reader)
        {
            var header = new List<string>();
            header.Add(reader.ReadLine());
            header.Add(reader.ReadLine());
            header.Add(reader.ReadLine());
            header.Add(reader.ReadLine());
            for (int i = 0; i < ColumnCount; i++)
            {
                header.Add(reader.ReadLine());
            }
            header.Add(reader.ReadLine());

            string mdCountStr;
            header.Add(mdCountStr = reader.ReadLine());
            int mdCount;
            // A differing count in the file is only reported; MetadataPairCount still decides how
            // many pairs are read.
            if (int.TryParse(mdCountStr, out mdCount) && mdCount != MetadataPairCount)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Info,
                    (ushort)ResultsFileNotificationCodes.MetadataCountParseError,
                    $"Metadata pair count {mdCount} doesn't match initial count {MetadataPairCount}.");
            }

            bool foundLiveFlagInfo = false;
            for (int i = 0; i < MetadataPairCount; i++)
            {
                string metadataKey = reader.ReadLine();
                string metadataValue = reader.ReadLine();

                if (String.Equals(metadataKey, _fileLiveFlagKey, StringComparison.OrdinalIgnoreCase))
                {
                    metadataValue = "0";    //Force file to close on next sync.
                    foundLiveFlagInfo = true;
                }

                header.Add(metadataKey);
                header.Add(metadataValue);
            }

            //Don't want to bother with corrupted EFD headers. I also suspect that if corrupted in this way
            //then the subsequent parts of the file will also be corrupted.
            if (!foundLiveFlagInfo)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Error,
                    (ushort)ResultsFileNotificationCodes.LiveFlagParseError,
                    $"Failed to find live flag info on time out. Aborting live flag update.");

                return null;
            }

            // The line after the metadata pairs is kept as the last header line.
            header.Add(reader.ReadLine());

            return header;
        }

        /// <summary>
        /// Opens the file for read and write with no sharing, so no other process can open it
        /// during the rewrite. It reads the edited header and every remaining line, then truncates
        /// the file and writes it all back. If the open fails or the flag is missing, the file is
        /// left untouched.
        /// </summary>
        private void WriteLiveFlagOnTimeout()
        {
            Stream fileStream = OpenEfdFileStream(_efdFilePath, FileAccess.ReadWrite, FileShare.None);

            if (fileStream == Stream.Null)
            {
                return;
            }

            List<string> efdHeader = null;
            List<string> efdData = null;

            using (fileStream)
            using (var sr = new StreamReader(fileStream))
            {
                efdHeader = ReadEfdHeader(sr);

                if (efdHeader == null)
                {
                    return;
                }

                efdData = new List<string>();

                string dataPointLine = sr.ReadLine();
                while (dataPointLine != null)
                {
                    efdData.Add(dataPointLine);
                    dataPointLine = sr.ReadLine();
                }

                // Header lines are joined with Environment.NewLine and data lines with "\n", each
                // part ending with its separator. Both contain the '\n' byte that SeekToNextPoint
                // counts.
                string fileContent = String.Join(Environment.NewLine, efdHeader) + Environment.NewLine;
                fileContent += String.Join("\n", efdData) + "\n";

                // The file is rewritten through the stream that holds it, so it stays locked until
                // the write ends.
                fileStream.SetLength(0);
                using (var sw = new StreamWriter(fileStream))
                {
                    sw.Write(fileContent);
                }
            }
        }

        /// <summary>
        /// Unparseable fields become NaN, and parsing uses the current culture. For example, "1.5\t
        /// abc 3" with three columns gives [1.5, NaN, 3]. A line with fewer fields than columnCount
        /// throws when it is indexed.
        /// </summary>
        private IList<double> ParseRawPoint(string rawPoint, int columnCount)
        {
            List<double> parsedPoint = new List<double>(columnCount);
            string[] splits = rawPoint.Split(splitCharacters, StringSplitOptions.RemoveEmptyEntries);
            foreach (int colIndex in Enumerable.Range(0, columnCount))
            {
                double parsedValue;
                bool parseSuccess = Double.TryParse(splits[colIndex], out parsedValue);
                parsedPoint.Add(parseSuccess ? parsedValue : double.NaN);
            }

            return parsedPoint;
        }

        private int? ExtractPointCount(StreamReader reader)
        {
            //Lines 1 and 2 are information related to the Exponent version that created the file - no parsing required.
            reader.ReadLine();
            reader.ReadLine();

            // At end of stream the line is empty, so the parse fails and null is returned.
            string currentPointLine = reader.ReadLine() ?? String.Empty;

            // The point count is the text before the first tab on line 3, or the whole line when
            // it has no tab.
            int splitIndex = currentPointLine.IndexOf('\t');
            splitIndex = splitIndex < 0 ? currentPointLine.Length : splitIndex;

            int currentPointCount;
            if (int.TryParse(currentPointLine.Substring(0, splitIndex), out currentPointCount))
            {
                return currentPointCount;
            }

            MainAppNotify.NotifyNoDialog(
                NotificationLevel.Error,
                (ushort)ResultsFileNotificationCodes.PointCountParseError,
                $"Failed to parse EFD header for point count at line 3. Received: \"{currentPointLine}\".");

            return null;
        }

        /// <summary>
        /// Skips 1 + columnCount + 1 lines, which assumes the file has exactly columnCount title
        /// lines.
        /// </summary>
        private void AdvanceStreamToMetadata(StreamReader reader, int columnCount)
        {
            reader.ReadLine();  //Unit conversion color - no parsing.

            for (int i = 0; i < columnCount; i++)
            {
                reader.ReadLine(); //Column titles.
            }

            reader.ReadLine(); //Empty separator line.
        }

        /// <summary>
        /// Checks only the text before the first tab of each key line, and stops reading at the
        /// flag. The file stays live unless the flag is found and parses to a value other than 1.
        /// For example, "0" ends the run, while "1", "x" or a missing flag keep it live.
        /// </summary>
        private bool ExtractLiveStatus(StreamReader sr, int metadataPairCount)
        {
            //Find the metadatum corresponding to the live flag.

            int mdCount;
            string mdCountStr = sr.ReadLine();
            if (int.TryParse(mdCountStr, out mdCount) && mdCount != metadataPairCount)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Info,
                    (ushort)ResultsFileNotificationCodes.MetadataCountParseError,
                    $"Metadata pair count {mdCount} doesn't match initial count {metadataPairCount}.");
            }

            string liveFlagString = null;

            for (int i = 0; i < metadataPairCount; i++)
            {
                string metadataKey = sr.ReadLine().Split('\t').First();
                if (String.Equals(metadataKey, _fileLiveFlagKey, StringComparison.OrdinalIgnoreCase))
                {
                    liveFlagString = sr.ReadLine();
                    break;
                }

                sr.ReadLine(); //Other metadata.
            }

            bool keepAlive = true;

            if (liveFlagString == null)
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Error,
                    (ushort)ResultsFileNotificationCodes.LiveFlagParseError,
                    $"Failed to find live flag info.");
            }
            else
            {
                int parsedVal;
                bool parseSuccess = int.TryParse(liveFlagString, out parsedVal);
                if (!parseSuccess)
                {
                    MainAppNotify.NotifyNoDialog(
                        NotificationLevel.Error,
                        (ushort)ResultsFileNotificationCodes.LiveFlagParseError,
                        $"Found file live flag key, but failed to parse value {liveFlagString}. Expected 0 or 1.");
                }

                keepAlive = !parseSuccess || parsedVal == 1;
            }

            return keepAlive;
        }

        /// <summary>
        /// Returns the lines for points beyond oldPointCount. For example, an old count of 100 and
        /// a header count of 130 seek 30 lines back from the end and read those 30. Equal counts
        /// return nothing quietly; a lower or missing count returns nothing and is reported.
        /// </summary>
        private List<string> ExtractNewPointLines(StreamReader reader, int? currentPointCount, int oldPointCount)
        {
            var newDataBlocks = new List<string>();

            if (currentPointCount != null && currentPointCount > oldPointCount)
            {
                int deltaPointCount = (int)currentPointCount - oldPointCount;

                // Moves the reader to the start of the first new line, which is independent of how
                // much header was read.
                SeekToNextPoint(reader, deltaPointCount);

                //Read in the new data blocks
                for (int i = 0; i < deltaPointCount; i++)
                {
                    newDataBlocks.Add(reader.ReadLine());
                }
            }
            else if (currentPointCount != oldPointCount)   //Notify if point count didn't increase.
            {
                MainAppNotify.NotifyNoDialog(
                    NotificationLevel.Info,
                    (ushort)ResultsFileNotificationCodes.PointCountDecreaseError,
                    $"Failed to parse valid point count from EFD file header. Previous point count: {oldPointCount}. Parsed point count: {(currentPointCount == null ? "Not found" : currentPointCount.Value.ToString())}.");
            }

            return newDataBlocks;
        }

        /// <summary>
        /// Arguably over optimised for this application, but this method attempts to seek to the byte offset of the first new data blocks
        /// as fast as possible (i.e. without reading in any new points). Technique is to read through the stream backwards
        /// bytewise, incrementing the new line encounter counter whenever we find a '\n' and stopping the search when the
        /// desired number of '\n's have been encountered.
        /// </summary>
        /// <remarks>Might be problematic with \r line endings. Will examine if apparent in practice.</remarks>
        /// <param name="streamReader">Open StreamReader from which to read and SEEK.</param>
        /// <param name="pointsToRead">Number of data points to seek to.</param>
        private void SeekToNextPoint(StreamReader streamReader, int pointsToRead)
        {
            // Trace for a file ending "A\nB\nC\n" with pointsToRead 2. Reading starts at "C" and
            // steps back, and the '\n' before C gives 1. Further steps reach the '\n' before B,
            // which gives 2. The loop stops just after that byte, so the next lines read are B and
            // C.
            Stream dataStream = streamReader.BaseStream;
            dataStream.Seek(-2, SeekOrigin.End);    //Assuming there is a return carriage after the last line, we want to ignore it.

            int newLinesRead = 0;
            while (newLinesRead != pointsToRead)
            {
                if (dataStream.ReadByte() == 0xA)  // '\n'
                {
                    newLinesRead++;
                }

                if (newLinesRead == pointsToRead)
                {
                    break;
                }

                dataStream.Seek(-2, SeekOrigin.Current); //Move backwards 1 more byte, and back a byte to compensate for frontward read.
            }

            // The reader still holds bytes buffered from its earlier position; without this
            // discard, ReadLine would return header text instead of the new points.
            streamReader.DiscardBufferedData();
        }

        #endregion

        #endregion

        public override InstrumentRange InstrumentRange
        {
            // Always the standard range for this file type.
            get { return InstrumentRange.Standard; }
        }

        public override RunningState InferredRunningState
        {
            get
            {
                // A live file reports Running whatever the base class would infer.
                return IsLive? RunningState.Running: base.InferredRunningState;
            }
        }

        #region Data Massaging

        /// <summary>
        /// Applies the ramp-type rules in setProcRampType to every zone.
        /// </summary>
        internal void SetProcRampType()
        {
            foreach (ResultsZone rz in this)
            {
                setProcRampType(rz);
            }
        }


        internal void SetSample(ElectroForceMetaHelper metaHelp)
        {
            Sample = new ElectroForceSample(metaHelp);
        }

        internal void SetEmptyProcedure()
        {
            Procedure = new Procedure();
            Procedure.InstrumentType = InstrumentType.ElectroForce;
        }

        /// <summary>
        /// Every zone becomes an advanced procedure. The ramp type is chosen from XVariable:
        /// desired temperature gives a temperature ramp, Guid.Empty or desired oscillation
        /// displacement give a time ramp, and frequency gives a frequency ramp. Any other value
        /// leaves it Unknown.
        /// </summary>
        private void setProcRampType(ResultsZone rz)
        {
            rz.ProcedureType = ProcedureType.Advanced;
            rz.RampType = (int)AdvancedRampType.Unknown;

            if (XVariable == ElectroForceVariableConstants.DesiredTemp)
            {
                rz.RampType = (int)AdvancedRampType.Temperature;
                return;
            }

            if (XVariable == Guid.Empty)
            {
                rz.RampType = (int)AdvancedRampType.Time;
                return;
            }

            if (XVariable == VariableConstants.Frequency)
            {
                rz.RampType = (int)AdvancedRampType.Frequency;
                return;
            }

            if (XVariable == ElectroForceVariableConstants.DesiredOscillationDisplacement)
            {
                rz.RampType = (int)AdvancedRampType.Time;
                return;
            }
        }

        internal void SetZoneNames()
        {
            foreach (ResultsZone rz in this)
            {
                setZoneName(rz);
            }
        }

        /// <summary>
        /// Starts from the subtype name for the zone's procedure and ramp type. " Sweep" is added
        /// unless the name already contains the sweep or ramp word. For advanced zones whose matrix
        /// holds InnerVariable, that variable's average text is added after it.
        /// </summary>
        internal void setZoneName(ResultsZone rz)
        {
            string name = ProcedureFactoryGeneral.GetSubTypeNameStatic(rz.ProcedureType, rz.RampType);

            if (!(name.Contains(Properties.Resources.Sweep)) && !(name.Contains(Properties.Resources.Ramp)))
            {
                name = name + " " + Properties.Resources.Sweep;
            }

            if (rz.ProcedureType == ProcedureType.Advanced)
            {
                ResultsMatrix matrix = rz.Matrix;
                if (matrix.ContainsVariable(InnerVariable))
                {
                    name = name + " " + ElectroForceHelpers.AverageValueString(InnerVariable, matrix);
                }

            }

            rz.Name = name;
        }

        #endregion

        #region FastSerialization

        /// <summary>
        /// Reads the helper's type-id and version wrapper around the base content under the file's
        /// lock. It returns false without reading content when PreRead fails.
        /// </summary>
        public override bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            lock (Key)
            {
                var helper = new FastSerializationReadHelper2(this.ObjectTypeId, this.Version, reader, log, this);
                byte subVer;
                int bytesLeft;
                if (helper.PreRead(out subVer, out bytesLeft))
                {
                    bool read = this.FastReadContent(reader, log, subVer, bytesLeft, o);
                    helper.PostRead();
                    return read;
                }
                return false;
            }
        }

        /// <summary>
        /// Writes the base content inside the helper's wrapper, under the same lock that the live
        /// sync holds.
        /// </summary>
        public override void FastWrite(BinaryWriter writer, object o)
        {
            lock (Key)
            {
                var helper = new FastSerializationWriteHelper2(this.ObjectTypeId, this.Version, writer);
                helper.PreWrite();

                FastWriteContent(writer, o);

                helper.PostWrite();
            }
        }

        /// <summary>
        /// The sub-version and byte count are not used; the content is the base class's own.
        /// </summary>
        private bool FastReadContent(BinaryReader reader, IFastSerializationLog log, byte thisVersion, int thisByteCount, object o)
        {
            return base.FastRead(reader, log, o);
        }

        private void FastWriteContent(BinaryWriter writer, object o)
        {
            base.FastWrite(writer, o);
        }

        /// <summary>
        /// These values are passed to the read and write helpers for the wrapper around this type's
        /// data.
        /// </summary>
        private short ObjectTypeId
        {
            get { return (short)ObjectTypeIds.ResultsFileELF; }
        }

        private byte Version { get { return 1; } }

        #endregion

        #region Initialization

        public override void CreateDefaultProcedure()
        {
            lock (Key)
            {
                this.Procedure = new Procedure();
            }
        }

        /// <summary>
        /// Stops the watcher and the timer before base disposal, so no more change or timeout
        /// events are raised for this file.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            CleanUpMonitors();
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// The type id is ignored; the geometry is always read as a clamp geometry.
        /// </summary>
        protected override IGeometry LoadGeometry(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
        {
            //Create it empty, no fancy factory. We don't need to detect the type, it is already of the only type.
            ElectroForceClampGeometry geometry = new ElectroForceClampGeometry();
            IVeryFastSerializable ifs = geometry as IVeryFastSerializable;
            CheckParameter.ForNull(ifs, null);
            //Read it in.
            ifs.FastRead(reader, log, o);
            return geometry;
        }

        protected override Sample LoadSample(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
        {
            // Only the sample type id is accepted.
            CheckParameter.ForEquality((int)objectTypeId, (int)ObjectTypeIds.Sample, null);
            // The stream is read into an ElectroForce sample, whatever subclass the base would
            // choose.
            Sample s = new ElectroForceSample();
            s.FastRead(reader, log, o);
            return s;
        }

        protected override void LoadProcedure(short objectTypeId, BinaryReader reader, IFastSerializationLog log, object o)
        {
            this.Procedure = new Procedure();
            this.Procedure.FastRead(reader, log, o);
        }

        /// <summary>
        /// Holding the lock means the copy can't interleave with a live sync, which takes the same
        /// lock.
        /// </summary>
        public override object Clone()
        {
            lock (Key)
            {
                ResultsFileELF file = new ResultsFileELF();
                file.CopyFrom(this);
                return file;
            }
        }

        #endregion

        #region IPublicFileParameters Implementation

        #region Sample Parameters

        public virtual bool HasSample
        {
            get { return this.Sample != null; }
        }

        /// <summary>
        /// A new list is built on each access; a sample that isn't a RheologySample is passed on as
        /// null.
        /// </summary>
        public virtual List<IParameterInformation> SampleParameters
        {
            get
            {
                RheologyFileSampleParameters rsp = new RheologyFileSampleParameters();
                List<IParameterInformation> ipi = rsp.GetSampleParameters(this.Sample as RheologySample);
                return ipi;
            }
        }

        public virtual IParametersChange GetSampleMonitor()
        {
            return ResultsFile.GetScalarPoolMonitor(this.Sample);
        }

        #endregion

        #region Geometry Parameters

        public virtual bool HasGeometry
        {
            get { return this.Geometry != null; }
        }

        public virtual string GeometryTitle
        {
            get { return Properties.Resources.ClampTitle; }
        }

        public virtual string GeometryTypeLabel
        {
            get { return "Unknown"; }
        }

        /// <summary>
        /// Returns an empty list when there is no geometry or it doesn't provide geometry
        /// parameters.
        /// </summary>
        public virtual List<IParameterInformation> GeometryParameters
        {
            get
            {
                if (this.HasGeometry)
                {
                    IGeometryParameters igp = this.Geometry as IGeometryParameters;
                    if (igp != null)
                    {
                        return igp.GetGeometryParameters(new ElectroForceGeometryParametersHelper());
                    }
                }

                return new List<IParameterInformation>();
            }
        }

        /// <summary>
        /// A geometry without scalars is passed on as null.
        /// </summary>
        public virtual IParametersChange GetGeometryMonitor()
        {
            return ResultsFile.GetScalarPoolMonitor(this.Geometry as IHasScalars);
        }

        #endregion

        #endregion
    }
}
