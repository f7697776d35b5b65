// Stands in for the host program's batch dataset: a QuantitationDataSet read from and written to a batch file (DataSet XML).
using System.Data;
using System.IO;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class BatchDataSet : QuantitationDataSet
    {
        public BatchDataSet()
        {
            DataSetName = "BatchDataSet";
        }

        /// <summary>
        /// The batch file the batch was read from (Analysis.BatchDataPathFileName).
        /// </summary>
        public string GetFullBatchFilePath(short batchId)
        {
            return Analysis.FindByBatchID(batchId)?.BatchDataPathFileName;
        }

        /// <summary>
        /// Reads a batch file. The data files are taken to lie in the batch file's folder, so the
        /// stored paths (DataPathName, CalibrationSTDPathName, BatchDataPathFileName) are set to it.
        /// </summary>
        public static BatchDataSet ReadBatch(string batchFilePath)
        {
            string fullPath = Path.GetFullPath(batchFilePath);
            string folder = Path.GetDirectoryName(fullPath);
            var dataSet = new BatchDataSet();
            dataSet.ReadXml(fullPath, XmlReadMode.IgnoreSchema);
            foreach (BatchRow sample in dataSet.Batch)
            {
                sample.DataPathName = folder;
            }
            foreach (CalibrationRow level in dataSet.Calibration.Where(c => !c.IsCalibrationSTDPathNameNull()))
            {
                level.CalibrationSTDPathName = Path.Combine(folder, LastPathPart(level.CalibrationSTDPathName));
            }
            foreach (AnalysisRow analysis in dataSet.Analysis)
            {
                analysis.BatchDataPathFileName = fullPath;
            }
            dataSet.AcceptChanges();
            return dataSet;
        }

        static string LastPathPart(string path)
        {
            return path.Split('/', '\\').Last(p => p.Length > 0);
        }
    }
}
