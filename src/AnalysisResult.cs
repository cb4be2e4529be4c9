/*
 * Lists outcomes of a run: one success value, a general failure, and failures tied to specific
 * stages.
 */
namespace Obrotro.MSILogAnalyzer
{
    public enum AnalysisResult
    {
        /// <summary>
        /// Success is listed first, so it is the zero default.
        /// </summary>
        Success,
        Failed,
        FailedUpdateCheck,
        FailedInvalidCommandLine,
        FailedDuringAnalysis,
        FailedDuringDataparsing,
        FailedDuringDataSerialization,
        FailedDuringJsonSaving,
        FailedUploadingToCIS,
        FailedDuringLogSaving
    }
}
