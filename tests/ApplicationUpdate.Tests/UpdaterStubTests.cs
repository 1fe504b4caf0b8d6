/*
 * Runs the UpdaterStub executable under mono in a fresh folder tree. The temp folder is given to
 * it through TMPDIR, and the test checks what the stub leaves there: the target, the client
 * library and the patcher files copied from beside the stub, the settings saved as the target's
 * config, and the log written by the started copy of StubTarget.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class UpdaterStubTests
{
    [Fact]
    public void StubCopiesTheUpdaterAndItsFilesToTempAndStartsTheCopy()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var stubDir = Path.Combine(root, "stub");
        var temp = Path.Combine(root, "temp") + Path.DirectorySeparatorChar;
        // The stub runs with caller as its working directory, which is separate from its own
        // folder.
        var caller = Path.Combine(root, "caller");
        Directory.CreateDirectory(stubDir);
        Directory.CreateDirectory(temp);
        Directory.CreateDirectory(caller);
        var here = AppDomain.CurrentDomain.BaseDirectory;
        foreach (var file in new[] { "UpdaterStub.exe", "ApplicationUpdate.Client.dll", "StubTarget.exe" })
            File.Copy(Path.Combine(here, file), Path.Combine(stubDir, file));
        // These three files hold only placeholder text; the test checks that they are copied, and
        // that settings.xml arrives as StubTarget.exe.config with the same text.
        File.WriteAllText(Path.Combine(stubDir, "patcher_lib.dll"), "lib");
        File.WriteAllText(Path.Combine(stubDir, "patcher_update.exe"), "updater");
        File.WriteAllText(Path.Combine(stubDir, "settings.xml"), "<configuration/>");

        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(stubDir, "UpdaterStub.exe") + "\" StubTarget.exe settings.xml -set-working-directory")
        {
            UseShellExecute = false,
            WorkingDirectory = caller,
        };
        // On Unix, mono takes its temp path from TMPDIR, so the copies land in the folder the
        // asserts look in.
        start.EnvironmentVariables["TMPDIR"] = temp;
        using (var stub = Process.Start(start))
            Assert.True(stub.WaitForExit(60000));

        foreach (var file in new[] { "StubTarget.exe", "ApplicationUpdate.Client.dll", "patcher_lib.dll", "patcher_update.exe" })
            Assert.True(File.Exists(Path.Combine(temp, file)), file);
        Assert.Equal("<configuration/>", File.ReadAllText(Path.Combine(temp, "StubTarget.exe.config")));

        var log = Path.Combine(temp, "StubTarget.log");
        // The stub may exit before its started copy has written the log, so this polls up to 300
        // times at 100 ms each, about 30 seconds in all.
        for (int i = 0; i < 300 && !File.Exists(log); i++)
            Thread.Sleep(100);
        Assert.Contains(Path.Combine(temp, "StubTarget.exe"), File.ReadAllText(log));
    }
}
