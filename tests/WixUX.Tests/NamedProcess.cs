using System;
using System.Diagnostics;
using System.IO;

namespace WixUX.Tests
{
    /// <summary>
    /// A sleeping process that runs under a name of the test's own.
    /// </summary>
    internal static class NamedProcess
    {
        public static Process Start(string name)
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("wixux").FullName, name);
            File.Copy("/bin/sleep", file);
            File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            return Process.Start(file, "60");
        }
    }
}
