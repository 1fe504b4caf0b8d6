/*
 * Runs a patcher from the console. A printing handler is attached to each event it subscribes to,
 * then one package is added from source to output, and ProcessEvents is polled every 100 ms on
 * this thread. The local flag done is shared with the handlers, and only the Error and
 * UpdateAvailable handlers set it, so the first error or update notice ends the loop.
 */
using System;
using System.IO;
using System.Threading;
using Solid.Patcher;

// Example of Solid.Patcher: adds one package whose URL is a local folder, pumps ProcessEvents until the
// package is done and prints each event. Usage: PatcherExample.exe [source folder] [output folder];
// by default it brings a temp folder up to its own folder.
class Program
{
    static void Main(string[] args)
    {
        var source = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
        var output = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "PatcherExample");
        bool done = false;
        // The using block disposes the patcher once the loop has ended, after the last
        // ProcessEvents call.
        using (var patcher = new Patcher("PatcherExample", "Patcher example", "", ""))
        {
            patcher.StateChange += (name, handle, p) => Console.WriteLine("state   {0}: {1} -> {2}", name, p.OldState, p.NewState);
            patcher.Status += (name, handle, s) => Console.WriteLine("status  {0}: {1}, {2} of {3} bytes left", name, s.PatcherState, s.DownloadBytesLeft, s.TotalBytes);
            patcher.FileDownloadComplete += (name, handle, f) => Console.WriteLine("file    {0}: {1} ({2} bytes)", name, f.Filename, f.Size);
            patcher.PreProcess += (string name, int handle, out bool wait, out bool copy, out bool delete, PatcherPreProcessParam p) =>
            {
                // Out parameters must be assigned on every path before the lambda returns, which
                // is also why these lambdas spell out their parameter types; each file asks for no
                // wait, a copy and a delete.
                wait = false; copy = true; delete = true;
                Console.WriteLine("pre     {0}: {1} -> {2}", name, p.DownloadPath, p.ProcessPath);
            };
            patcher.PostProcess += (string name, int handle, out bool wait, PatcherPostProcessParam p) =>
            {
                wait = false;
                Console.WriteLine("post    {0}: {1}", name, p.ProcessPath);
            };
            patcher.Log += (handle, time, message) => Console.WriteLine("log     {0} {1}", time, message);
            patcher.Error += (handle, error, time, message) => { Console.WriteLine("error   {0} {1}: {2}", time, error, message); done = true; };
            patcher.UpdateAvailable += (name, handle, u) => { Console.WriteLine("update  {0}: version {1} -> {2}", name, u.CurrentVersion, u.AvailableVersion); done = true; };
            patcher.AddPackage("example", source, output);
            // If neither Error nor UpdateAvailable is raised, nothing else sets done and this loop
            // never exits; the 100 ms sleep keeps it from spinning.
            while (!done)
            {
                patcher.ProcessEvents();
                Thread.Sleep(100);
            }
        }
    }
}
