using System;
using System.IO;
using Calculator;
using Xunit;

// Utility keeps its replacement tables in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wasabi.Tests
{
    /// <summary>
    /// A temporary working folder of the test's own, ending with a separator as gpCommunicator
    /// expects, and a gpCommunicator on Debian's gp that works in it.
    /// </summary>
    public class Folder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wasabi-" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
        public readonly gpCommunicator Gp;

        public Folder()
        {
            Directory.CreateDirectory(Path);
            Gp = new gpCommunicator("/usr/bin/gp", Path);
        }

        public string Write(string name, string text)
        {
            File.WriteAllText(Path + name, text);
            return Path + name;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
