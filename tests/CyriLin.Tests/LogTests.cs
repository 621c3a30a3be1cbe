/*
 * Checks that a logger set to Info passes its Info and Fatal entries, in call order, to its
 * LogWritten handlers and drops the Debug entry.
 */
using System.Collections.Generic;
using Talralor.DotNETLibrary.Log;
using Xunit;

namespace CyriLin.Tests
{
    public class LogTests
    {
        [Fact]
        public void Logger_writes_at_its_level_and_drops_entries_above_it()
        {
            ILog log = LogManager.GetLogger("Test");
            log.Level = LogLevel.Info;
            var written = new List<LogEntry>();
            log.LogWritten += (s, e) => written.Add(e.Entry);

            log.Debug("dropped");
            log.Info("kept");
            log.Fatal("kept too");

            // Levels are compared in call order, so the dropped Debug call leaves no gap.
            Assert.Equal(new[] { LogLevel.Info, LogLevel.Fatal }, written.ConvertAll(e => e.Level));
            Assert.Equal("kept", written[0].Message);
        }
    }
}
