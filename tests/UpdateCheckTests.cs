using System;
using System.Xml.Schema;
using Xunit;

namespace Obrotro.MSILogAnalyzer.Tests
{
    /// <summary>
    /// The self-update check against the update server stand-in.
    /// </summary>
    public class UpdateCheckTests
    {
        private static SelfUpdateChecker Check(StandIn standIn)
        {
            // LoadResources must run before ToolXmlSchema is read, since the checker is built with
            // that schema.
            MsiLogAnalyzer.LoadResources();
            var checker = new SelfUpdateChecker(new Uri(standIn.UpdateUrl), MsiLogAnalyzer.ToolXmlSchema, "1.0.0.0");
            checker.CheckForUpdate();
            return checker;
        }

        [Fact]
        public void OnlyANewerVersionIsAnUpdate()
        {
            using (var standIn = new StandIn(" 1.2 "))
            {
                SelfUpdateChecker checker = Check(standIn);
                Assert.True(checker.IsUpdateAvailable);
                Assert.Equal(new Version(1, 2), checker.LatestVersion);
                Assert.Equal("https://downloads.example/msiloganalyzer", checker.UpdateUrl);
            }
            using (var standIn = new StandIn("1.0.0.0"))
            {
                SelfUpdateChecker checker = Check(standIn);
                Assert.False(checker.IsUpdateAvailable);
                Assert.Null(checker.UpdateUrl);
            }
        }

        [Fact]
        public void DocumentThatFailsTheSchemaThrows()
        {
            // This document holds only a version element, and the check throws
            // XmlSchemaValidationException instead of returning a result.
            using (var standIn = new StandIn("<?xml version=\"1.0\"?><msiLogAnalyzer><version>1.2.0.0</version></msiLogAnalyzer>", true))
            {
                Assert.Throws<XmlSchemaValidationException>(() => Check(standIn));
            }
        }

        [Fact]
        public void NewerVersionPromptsAndAnyKeyButOneGoesOn()
        {
            using (var standIn = new StandIn("1.2.0.0"))
            {
                // Input "n" answers the update prompt; it is not the key that stops the run, so
                // analysis goes on and the 1920 failure is still reported.
                RunResult run = Cli.Run(new[] { "-msilogfile", Paths.CopyLog("vda_1920.log"), "-upload", "no" }, Cli.WithStandIn(standIn.Port), input: "n");
                Assert.Contains("Update found. Current Version: 1.0.0.0, Latest Version: 1.2.0.0", run.Output);
                Assert.Contains("Detected old version of the tool.", run.Output);
                Assert.Contains("Failure Error Code: 1920", run.Output);
            }
        }
    }
}
