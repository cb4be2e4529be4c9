/*
 * Runs the tool against a StandIn server and counts the files in its Uploads folder to see what
 * was sent. By default a failure record is uploaded and matches the JSON written beside the log,
 * while a success log uploads nothing. A SendExperienceMetrics value of 1 forces an upload despite
 * "-upload no". With no server listening, the run still analyses the log but exits with
 * FailedUploadingToCIS.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// The failure record goes to Insight Services (the stand-in) and the exit code follows.
    /// </summary>
    public class UploadTests
    {
        [Fact]
        public void FailureRecordIsUploadedByDefaultAndASuccessIsNot()
        {
            using (var standIn = new StandIn("1.0.0.0"))
            {
                // The program path from Cli.WithStandIn is reused for both runs, so they share one
                // Uploads folder.
                string program = Cli.WithStandIn(standIn.Port);
                string log = Paths.CopyLog("vda_1920.log");
                RunResult run = Cli.Run(new[] { "-msilogfile", log }, program);

                Assert.Equal(0, run.ExitCode);
                // Exactly one file arrives; its name without extension is the printed id, and its
                // text equals the local JSON record.
                string record = Assert.Single(Directory.GetFiles(standIn.Uploads));
                Assert.Contains("Uploaded to Obrotro Insight Services with id " + Path.GetFileNameWithoutExtension(record), run.Output);
                Assert.Equal(File.ReadAllText(Path.ChangeExtension(log, ".json")), File.ReadAllText(record));

                run = Cli.Run(new[] { "-msilogfile", Paths.CopyLog("vda_success.log") }, program);
                Assert.Equal(0, run.ExitCode);
                // Still one file, so the success log added no upload.
                Assert.Single(Directory.GetFiles(standIn.Uploads));
            }
        }

        [Fact]
        public void SendExperienceMetricsUploadsDespiteUploadNo()
        {
            // The value is deleted in finally so the override does not carry over to other runs.
            const string Key = @"SOFTWARE\Obrotro\MSILogAnalyzer";
            using (var standIn = new StandIn("1.0.0.0"))
            {
                string program = Cli.WithStandIn(standIn.Port);
                string[] args = { "-msilogfile", Paths.CopyLog("vda_1920.log"), "-upload", "no" };
                // With 0 and "-upload no", nothing is uploaded; switching to 1 with the same
                // arguments uploads one record.
                RegistryUtilities.SetRegValue(Key, "SendExperienceMetrics", 0, RegistryValueKind.DWord);
                try
                {
                    Assert.Equal(0, Cli.Run(args, program).ExitCode);
                    Assert.Empty(Directory.GetFiles(standIn.Uploads));

                    RegistryUtilities.SetRegValue(Key, "SendExperienceMetrics", 1, RegistryValueKind.DWord);
                    Assert.Equal(0, Cli.Run(args, program).ExitCode);
                    Assert.Single(Directory.GetFiles(standIn.Uploads));
                }
                finally
                {
                    RegistryUtilities.DeleteRegValue(Key, "SendExperienceMetrics");
                }
            }
        }

        [Fact]
        public void StoppedServicesFailTheUpdateCheckQuietlyAndTheUploadWithExitCode8()
        {
            // The free port has no server behind it, so both the update check and the upload fail:
            // the first is only reported and the run continues, while the second sets the exit
            // code.
            RunResult run = Cli.Run(new[] { "-msilogfile", Paths.CopyLog("vda_1920.log") }, Cli.WithStandIn(StandIn.FreePort()));

            Assert.Contains("Got non fatal error while checking for an update to the tool. Continuing.", run.Output);
            Assert.Contains("Failure Error Code: 1920", run.Output);
            Assert.Contains("Exception while serializing", run.Output);
            Assert.Equal((int)AnalysisResult.FailedUploadingToCIS, run.ExitCode);
        }
    }
}
