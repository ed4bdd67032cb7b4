/*
 * Checks that a logger's records reach both console and file handlers, and that aborting a delay
 * that has already fired does not cancel a newer delay. LoggingCollection declares the "Logging"
 * collection with parallel runs disabled, because Log and Console.Error are process-wide.
 */
using System;
using System.IO;
using System.Threading;
using Rallevex.Utils;
using Rallevex.Utils.IO;
using Rallevex.Utils.Logging;
using Rallevex.Utils.Timers;
using Xunit;

namespace Rallevex.Tests.Utils
{
    /// <summary>Log and Console.Error are process-wide: nothing else may log while this test owns them.</summary>
    [CollectionDefinition("Logging", DisableParallelization = true)]
    public sealed class LoggingCollection
    {
    }

    [Collection("Logging")]
    public class LoggingTests
    {
        [Fact]
        public void LoggerRecordsReachTheConsoleAndFileHandlers()
        {
            TextWriter oldError = Console.Error;
            var console = new StringWriter();
            using (var dir = new TempDirectory())
            {
                string file = dir.CombinePath("app.log");
                try
                {
                    // Console.Error is swapped for a StringWriter so the console handler's output
                    // can be checked.
                    Console.SetError(console);
                    var handler = new CompositeLogHandler(2);
                    handler.Add(new ConsoleLogHandler());
                    handler.Add(new FileLogHandler(file, FileLogHandler.DISABLE_AUTO_MANAGE_LOG_FILE));
                    Log.Init(handler);

                    new Logger("U2Module").Warning("disk low");
                    // The output is asserted only after ShutDown.
                    Log.ShutDown();
                }
                finally
                {
                    // Restored in finally so a failure does not leave later tests writing into
                    // this StringWriter.
                    Console.SetError(oldError);
                }

                Assert.Contains("[Warning] U2Module: disk low", console.ToString());
                Assert.Contains("[Warning] U2Module: disk low", File.ReadAllText(file));
            }
        }

        [Fact]
        public void AbortingADelayThatHasRunLeavesANewerDelayAlone()
        {
            var first = new ManualResetEvent(false);
            int firstId = TimerUtil.Delay("U2First", () => first.Set(), 10);
            Assert.True(first.WaitOne(5000));
            // By now the first delay has run, and the extra 200 ms lets any work after its
            // callback settle before its id is aborted below.
            Thread.Sleep(200);

            var second = new ManualResetEvent(false);
            TimerUtil.Delay("U2Second", () => second.Set(), 100);
            // Aborting the old id is expected to leave the second delay to fire.
            TimerUtil.AbortDelay(firstId);

            Assert.True(second.WaitOne(5000));
        }
    }
}
