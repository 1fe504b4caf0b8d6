using System;
using System.IO;

// A small program for trying UpdaterStub: the stub copies it into the temp folder and starts the copy,
// which notes where it runs from in StubTarget.log beside itself.
class Program
{
    static void Main()
    {
        var self = typeof(Program).Assembly.Location;
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(self), "StubTarget.log"), "started from " + self);
        Console.WriteLine("started from " + self);
    }
}
