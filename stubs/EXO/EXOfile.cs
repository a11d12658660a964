// Stand-in for the EXO libraries' file access (EXOfile) and domain paths (DomainCx). There are no
// virtual domains on this machine, so every path is already a real one.
using System.IO;
using System.Text;

namespace EXO
{
    public class EXOfile
    {
        private readonly FileStream stream;
        private readonly Encoding encoding;

        private EXOfile(FileStream stream, Encoding encoding)
        {
            this.stream = stream;
            this.encoding = encoding;
        }

        /// <summary>
        /// Creates or empties the file for the encoding that InFlags asks for (0x20200000 UTF-8,
        /// 0x00200000 UTF-16 with its byte-order mark, 0x08000000 ASCII, else UTF-8); null when it
        /// can't be opened.
        /// </summary>
        public static EXOfile OpenWrite(string FileName, uint InFlags, ref uint OutFlags, string Password)
        {
            Encoding encoding = new UTF8Encoding(false);
            if ((InFlags & 0x08000000u) != 0)
                encoding = Encoding.ASCII;
            else if ((InFlags & 0x20200000u) == 0x00200000u)
                encoding = Encoding.Unicode;
            try
            {
                var stream = new FileStream(Controller.LocalPath(FileName), FileMode.Create, FileAccess.Write);
                byte[] preamble = encoding.GetPreamble();
                stream.Write(preamble, 0, preamble.Length);
                OutFlags = 0;
                return new EXOfile(stream, encoding);
            }
            catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException)
            {
                OutFlags = 1;
                return null;
            }
        }

        public bool WriteString(string Text, uint InFlags, ref uint OutFlags)
        {
            byte[] bytes = encoding.GetBytes(Text);
            return WriteBuffer(bytes, (uint)bytes.Length, InFlags, ref OutFlags);
        }

        public bool WriteBuffer(byte[] Buffer, uint Length, uint InFlags, ref uint OutFlags)
        {
            stream.Write(Buffer, 0, (int)Length);
            OutFlags = 0;
            return true;
        }

        public void Close()
        {
            stream.Close();
        }

        /// <summary>True for an existing file or folder.</summary>
        public static bool FileExists(string FileName)
        {
            string path = Controller.LocalPath(FileName);
            return File.Exists(path) || Directory.Exists(path);
        }

        public static string GetFilePart(string FileName)
        {
            return FileName.Substring(FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        public static string GetDirPart(string FileName)
        {
            return FileName.Substring(0, System.Math.Max(FileName.LastIndexOfAny(new[] { '\\', '/' }), 0));
        }
    }

    public class DomainCx
    {
        public enum tDomain
        {
        }

        public tDomain Domain { get; set; }

        public string TransVirtPath(string VirtPath, uint InFlags, ref uint OutFlags)
        {
            OutFlags = 0;
            return VirtPath;
        }
    }
}
