using System;
using System.IO;
namespace ReadSaveSettingsVPac.Tests
{
    /// <summary>
    /// Tests don't run in parallel (xunit.runner.json): EXOLINE_SIM and the shared name client are
    /// process-wide. A temporary folder holding a simulated controller at PLA 1, ELA 2 (see stubs/EXO/Controller.cs),
    /// which EXOLINE_SIM points at while the test runs.
    /// </summary>
    internal sealed class TempProject : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "rssv-" + Guid.NewGuid().ToString("N"));

        public TempProject(params string[] memory)
        {
            Directory.CreateDirectory(Path.Combine(Controller, "files"));
            File.WriteAllLines(Path.Combine(Controller, "memory.txt"), memory);
            Environment.SetEnvironmentVariable("EXOLINE_SIM", Path.Combine(Root, "sim"));
        }

        public string Controller => Path.Combine(Root, "sim", "1-2");

        public string[] Memory => File.ReadAllLines(Path.Combine(Controller, "memory.txt"));

        /// <summary>Writes a file into the folder, relative to Root, and gives its path.</summary>
        public string Write(string name, params string[] lines)
        {
            string path = Path.Combine(Root, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("EXOLINE_SIM", null);
            Directory.Delete(Root, true);
        }
    }
}
