/*
 * Tests two trace listeners. In the first, the log path holds an environment variable, and a
 * written line is read back from the expanded path. The second names its log after the program
 * file and the time, under the Personal folder.
 */
using System;
using System.IO;
using ApplicationUpdate.Client;
using Xunit;

public class TraceListenerTests
{
    [Fact]
    public void EnvironmentTraceListenerExpandsVariablesInItsPath()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The process-wide variable is set before the listener is built, so %TRACE_TEST_DIR% can
        // expand to the fresh folder.
        Environment.SetEnvironmentVariable("TRACE_TEST_DIR", dir);
        using (var listener = new EnvironmentTraceListener("%TRACE_TEST_DIR%/trace.log"))
        {
            listener.WriteLine("hello");
            listener.Flush();
        }
        Assert.Contains("hello", File.ReadAllText(Path.Combine(dir, "trace.log")));
    }

    [Fact]
    public void MyDocumentsTraceListenerNamesTheLogAfterTheProgramAndTime()
    {
        var listener = new MyDocumentsTraceListener("/some/where/Updater.exe");
        var name = Path.GetFileName(listener.LogFileName);
        Assert.Matches(@"^Updater_\d{8}_\d{6}\.log$", name);
        Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Personal), listener.LogFileName);
    }
}
