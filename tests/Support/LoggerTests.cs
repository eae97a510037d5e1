/*
 * Checks that MCLogger writes a warning line to its file and that a disposed logger is not reused.
 * Each test logs into a new temp folder, polls IsWorking for up to 10 s until the write is done,
 * disposes the logger, then compares the file with the returned line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Logger;
using Xunit;

namespace Tests.Support
{
    public class LoggerTests
    {
        [Fact]
        public void MCLoggerWritesItsLineToItsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mclog" + Guid.NewGuid().ToString("N"));
            var logger = MCLogger.GetInstance("Unit", dir);
            var info = logger.Warn("hello");

            var watch = Stopwatch.StartNew();
            while (logger.IsWorking && watch.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            logger.Dispose();

            Assert.False(logger.IsWorking);
            string text = File.ReadAllText(info.Path, Encoding.Default);
            // The file holds exactly that line ending in a single \n, read in the system default
            // encoding.
            Assert.Equal(info.LogMsg + "\n", text);
            Assert.EndsWith("[警示]: hello", info.LogMsg);
            File.Delete(info.Path);
        }

        // A disposed logger is not handed out again: the channel's next logger writes its line.
        [Fact]
        public void MCLoggerAfterDispose_TheNextLoggerWrites()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mclog" + Guid.NewGuid().ToString("N"));
            // This first instance for the channel is disposed before any write.
            MCLogger.GetInstance("Unit", dir).Dispose();
            var logger = MCLogger.GetInstance("Unit", dir);
            var info = logger.Warn("again");

            var watch = Stopwatch.StartNew();
            while (logger.IsWorking && watch.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            logger.Dispose();

            Assert.Equal(info.LogMsg + "\n", File.ReadAllText(info.Path, Encoding.Default));
            File.Delete(info.Path);
        }

    }
}
