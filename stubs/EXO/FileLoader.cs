// Stand-in for the EXO libraries' file loader (EXOFileLoader) and its callbacks (EXOREPSLoader).
// It moves files from the simulated controller described at the top of Controller.cs.
using System;
using System.IO;
using EXO;
using EXOREPSLoader;

namespace EXOREPSLoader
{
    public interface IREPSProgressCallback
    {
        void REPSProgress(double ZeroToOne);
    }

    public interface IREPSErrorCallback
    {
        void REPSErrorMessage(string msg);
    }
}

namespace EXOFileLoader
{
    public class FileLoader : IDisposable
    {
        public byte PLA { get; set; }
        public byte ELA { get; set; }
        public IntPtr EXOlinePort { get; set; }
        public byte PartitionNumber { get; set; }
        public IREPSProgressCallback ProgressCallback { get; set; }

        /// <summary>
        /// The file's place in the controller's file list, sorted by name without case;
        /// uint.MaxValue when the controller does not hold it.
        /// </summary>
        public uint GetFileNumber(string FileName)
        {
            var files = Controller.Files(PLA, ELA);
            int index = files == null ? -1 : files.FindIndex(f => string.Equals(f, FileName, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? uint.MaxValue : (uint)index;
        }

        /// <summary>Copies file number FileNumber to Path, reporting progress from 0 to 1.</summary>
        public void MoveFromController(string Path, uint FileNumber)
        {
            ProgressCallback?.REPSProgress(0.0);
            File.Copy(Controller.FilePath(PLA, ELA, Controller.Files(PLA, ELA)[(int)FileNumber]), Controller.LocalPath(Path), true);
            ProgressCallback?.REPSProgress(1.0);
        }

        public void Dispose()
        {
        }
    }
}
