/*
 * Tests the Patcher wrapper around a native patching library, using local folders. NewFolder makes
 * a fresh temporary folder, and Record subscribes to every patcher event and logs each one as a
 * short line, so a test can compare the whole sequence. The handlers set the out flags:
 * pre-processing copies without waiting or deleting, and post-processing does not wait. A package
 * maps a source folder to an output folder, and after ProcessEvents the log shows the run step by
 * step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Solid.Patcher;
using Xunit;

// One class, so the tests run one at a time: the native library's state is process-wide.
public class PatcherTests
{
    static string NewFolder()
    {
        // A GUID in N form gives a name no other folder shares, so tests never see each other's
        // files.
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static List<string> Record(Patcher patcher)
    {
        var events = new List<string>();
        patcher.StateChange += (name, handle, p) => events.Add("state " + p.OldState + ">" + p.NewState);
        patcher.Status += (name, handle, s) => events.Add("status " + s.PatcherState);
        patcher.FileDownloadComplete += (name, handle, f) => events.Add("file " + f.Filename + " " + f.Size);
        // PreProcess and PostProcess take out parameters, so these lambdas must declare every
        // parameter type and assign each out value.
        patcher.PreProcess += (string name, int handle, out bool wait, out bool copy, out bool delete, PatcherPreProcessParam p) =>
        {
            wait = false; copy = true; delete = false;
            events.Add("pre " + Path.GetFileName(p.ProcessPath));
        };
        patcher.PostProcess += (string name, int handle, out bool wait, PatcherPostProcessParam p) =>
        {
            wait = false;
            events.Add("post " + Path.GetFileName(p.ProcessPath));
        };
        patcher.UpdateAvailable += (name, handle, u) => events.Add("update " + name + " " + u.CurrentVersion + ">" + u.AvailableVersion);
        patcher.Error += (handle, error, time, message) => events.Add("error " + handle + " " + error);
        return events;
    }

    [Fact]
    public void OptionsRoundTripAndPackagesAreAddedAndRemoved()
    {
        using (var patcher = new Patcher("test", "Test", "", ""))
        {
            // DownloadRate needs a long for 1L << 40; the round trip checks that every field comes
            // back equal.
            var options = new PatcherOptions { CacheSize = 7, RandomPortMax = 9000, RateLimitEnabled = true, DownloadRate = 1L << 40, ConfigureFirewall = true };
            Assert.True(patcher.SetPatcherOptions(options));
            Assert.True(patcher.GetPatcherOptions(out var read));
            Assert.Equal(options, read);

            Assert.True(patcher.AddPackage("p", NewFolder(), NewFolder()));
            var packageOptions = new PatcherPackageOptions { BitBaseActive = true, RestartCommandLine = "restart --now" };
            Assert.True(patcher.SetPackageOptions("p", packageOptions));
            Assert.True(patcher.GetPackageOptions("p", out var readPackage));
            Assert.Equal(packageOptions, readPackage);
            Assert.True(patcher.RemovePackage("p"));
            // After removal the package is unknown, so GetActive returns false.
            Assert.False(patcher.GetActive("p", out _));
        }
    }

    [Fact]
    public void UpdateCopiesTheDifferingFilesAndRaisesTheEventsInOrder()
    {
        // Only sub/new.txt differs: same.txt already matches in the output, so the single download
        // event names new.txt and its 3 bytes.
        string source = NewFolder(), output = NewFolder();
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "sub", "new.txt"), "new");
        File.WriteAllText(Path.Combine(source, "same.txt"), "same");
        File.WriteAllText(Path.Combine(output, "same.txt"), "same");
        using (var patcher = new Patcher("test", "Test", "", ""))
        {
            var events = Record(patcher);
            patcher.AddPackage("p", source, output);
            patcher.ProcessEvents();

            Assert.Equal(new[] {
                "state Idle>Prepare", "status Prepare", "state Prepare>Download", "status Download", "file sub/new.txt 3",
                "state Download>PreProcess", "status PreProcess", "pre new.txt", "state PreProcess>PostProcess", "status PostProcess",
                "post new.txt", "state PostProcess>TaskComplete", "status TaskComplete", "update p 0>1" }, events);
            Assert.Equal("new", File.ReadAllText(Path.Combine(output, "sub", "new.txt")));
            // The handler declined the delete, so the download stays.
            Assert.True(File.Exists(Path.Combine(output, "sub", "new.txt.download")));
            Assert.True(patcher.GetPackageTotalFiles("p", out var total));
            // Both source files count in the total, the unchanged one too, giving 2.
            Assert.Equal(2, total);
        }
    }

    [Fact]
    public void MissingSourceFolderRaisesAnErrorAndFails()
    {
        using (var patcher = new Patcher("test", "Test", "", ""))
        {
            var events = Record(patcher);
            // The user handle set here comes back as the Error event's first argument, hence
            // "error 5".
            patcher.SetUserHandle(5);
            patcher.AddPackage("p", Path.Combine(NewFolder(), "missing"), NewFolder());
            patcher.ProcessEvents();
            // A missing source fails at RetrievePackage, and the state goes straight from Idle to
            // Failed.
            Assert.Equal(new[] { "error 5 RetrievePackage", "state Idle>Failed", "status Failed" }, events);
        }
    }
}
