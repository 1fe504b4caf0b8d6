/*
 * Copies a given program, its optional config and the updater's own files through StubHelpers,
 * then launches that program from the temp directory.
 */
namespace UpdaterStub {
    using System;
    using System.IO;
    using System.Diagnostics;
    using ApplicationUpdate.Client;
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (Environment.CommandLine.Contains("-set-working-directory"))
            {
                Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            }

            var tempdir = Path.GetTempPath();
            // Only the file name of args[0] is kept, so the launch path is the temp directory plus
            // that name; with no arguments this line throws.
            var newPath = Path.Combine(tempdir, Path.GetFileName(args[0]));
            
            StubHelpers.CopyFileForStub(args[0]);
            if (args.Length > 1 && !String.IsNullOrEmpty(args[1]))
            {
                // The config is stored under args[0] plus .config.
                StubHelpers.CopyFileForStub(args[1], args[0]+".config");
            }

            StubHelpers.CopyFileForStub(Path.GetFileName(typeof(StubHelpers).Assembly.Location));
            StubHelpers.CopyFileForStub("patcher_lib.dll");
            StubHelpers.CopyFileForStub("patcher_update.exe");

            Process.Start(newPath);
        }
    }
}
