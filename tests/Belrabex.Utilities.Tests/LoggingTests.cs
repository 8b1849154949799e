/*
 * Points the shared trace folder at a temporary folder, configures log4net through Log4NetSetup
 * and checks which lines land in which files. The finally block resets logging and restores the
 * folder, so later tests see the original setup.
 */
using System.IO;
using log4net;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void SetupWritesItsLogFilesUnderTheTraceFolder()
        {
            // Saved so that the finally block can restore it.
            var traces = CommonHeimdalData.TraceDirectory;
            using (var folder = new TempFolder())
            {
                CommonHeimdalData.TraceDirectory = Path.Combine(folder.Path, "trace");
                try
                {
                    Log4NetSetup.Setup("agent.log");
                    var log = LogManager.GetLogger(typeof(LoggingTests));
                    log.Info("an info line");
                    log.Debug("a debug line");
                    // Resetting closes the appenders, which flushes the files before they are
                    // read.
                    LogManager.GetRepository().ResetConfiguration();

                    // The main file gets Info lines but not Debug lines; a second file, with the
                    // debugging_ prefix, gets Debug lines.
                    var main = File.ReadAllText(Path.Combine(CommonHeimdalData.TraceDirectory, "agent.log"));
                    var debugging = File.ReadAllText(Path.Combine(CommonHeimdalData.TraceDirectory, "debugging_agent.log"));
                    Assert.Contains("an info line", main);
                    Assert.DoesNotContain("a debug line", main);
                    Assert.Contains("a debug line", debugging);

                    // Without includeUserName the file name carries no user or domain tag.
                    Log4NetSetup.Setup("plain.log", false, false);
                    LogManager.GetLogger(typeof(LoggingTests)).Info("a plain line");
                    LogManager.GetRepository().ResetConfiguration();
                    Assert.Contains("a plain line", File.ReadAllText(Path.Combine(CommonHeimdalData.TraceDirectory, "plain.log")));
                }
                finally
                {
                    // Runs even when an assertion fails, so no appender is left holding files in
                    // the folder before it is disposed.
                    LogManager.GetRepository().ResetConfiguration();
                    CommonHeimdalData.TraceDirectory = traces;
                }
            }
        }
    }
}
