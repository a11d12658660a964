// Stand-in for the EXOline controller itself, used by the EXOcom and FileLoader stand-ins. The
// controller is a device, so it is simulated with plain text files under the folder named by the
// environment variable EXOLINE_SIM (unset, or the folder missing: no controller answers):
//
//   $EXOLINE_SIM/<PLA>-<ELA>/memory.txt   one entry a line, fields separated by one space:
//       <ln> <cell> <value>                a variable (the active partition is ln 241 cell 88)
//       label <ln> <cell> <value>          a label-table string (DataClass.LabelTable)
//       part <partition> <attr> <value>    a partition attribute (109 revision, 7001 build)
//       file <name> <attr> <value>         a file attribute (6102 the file's ln)
//   $EXOLINE_SIM/<PLA>-<ELA>/files/        the controller's files, numbered in the order of
//                                          their names compared without case
//
// The value is the rest of the line, so strings may hold spaces. Numbers use '.' as the decimal
// separator and logic values are 1 or 0 (True/False is read too). A set call replaces the value
// of a line that is there; an address with no line is not in the controller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EXO
{
    internal static class Controller
    {
        /// <summary>Com error (low byte of OutFlags): no controller answers at that address.</summary>
        internal const ushort NoAnswer = 0x01;
        /// <summary>Controller errors (bits 8-15 of OutFlags).</summary>
        internal const ushort NoAddress = 0x01;
        internal const ushort WrongType = 0x02;

        internal static uint ComError(ushort code) { return code; }
        internal static uint ModError(ushort code) { return (uint)code << 8; }

        /// <summary>Turns backslashes into this machine's separator.</summary>
        internal static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Folder(byte PLA, byte ELA)
        {
            string root = Environment.GetEnvironmentVariable("EXOLINE_SIM");
            if (string.IsNullOrEmpty(root)) return null;
            string folder = Path.Combine(root, PLA + "-" + ELA);
            return Directory.Exists(folder) ? folder : null;
        }

        /// <summary>The controller's file names in file-number order, or null when none answers.</summary>
        internal static List<string> Files(byte PLA, byte ELA)
        {
            string folder = Folder(PLA, ELA);
            if (folder == null) return null;
            string files = Path.Combine(folder, "files");
            if (!Directory.Exists(files)) return new List<string>();
            return Directory.GetFiles(files).Select(Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal static string FilePath(byte PLA, byte ELA, string name)
        {
            return Path.Combine(Folder(PLA, ELA), "files", name);
        }

        private static string KeyOf(string line)
        {
            int keyFields = line.StartsWith("label ") || line.StartsWith("part ") || line.StartsWith("file ") ? 3 : 2;
            string[] fields = line.Split(new[] { ' ' }, keyFields + 1);
            return fields.Length > keyFields ? string.Join(" ", fields, 0, keyFields) : null;
        }

        /// <summary>
        /// Reads memory.txt and finds the line of key; sets OutFlags (0 on success) as EXOline does.
        /// </summary>
        private static bool Find(byte PLA, byte ELA, string key, out string[] lines, out int index, ref uint OutFlags)
        {
            lines = null;
            index = -1;
            string folder = Folder(PLA, ELA);
            if (folder == null)
            {
                OutFlags = ComError(NoAnswer);
                return false;
            }
            string memory = Path.Combine(folder, "memory.txt");
            lines = File.Exists(memory) ? File.ReadAllLines(memory) : new string[0];
            index = Array.FindIndex(lines, l => KeyOf(l) == key);
            OutFlags = index < 0 ? ModError(NoAddress) : 0;
            return index >= 0;
        }

        /// <summary>Reads the value held under key and converts it to the type asked for.</summary>
        internal static bool Read<T>(byte PLA, byte ELA, string key, ref T value, ref uint OutFlags, Func<string, T> convert)
        {
            string[] lines;
            int index;
            if (!Find(PLA, ELA, key, out lines, out index, ref OutFlags)) return false;
            try
            {
                value = convert(lines[index].Substring(key.Length + 1));
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                OutFlags = ModError(WrongType);
                return false;
            }
        }

        /// <summary>Writes value back into memory.txt in place of the value held under key.</summary>
        internal static bool Set(byte PLA, byte ELA, string key, string value, ref uint OutFlags)
        {
            string[] lines;
            int index;
            if (!Find(PLA, ELA, key, out lines, out index, ref OutFlags)) return false;
            lines[index] = key + " " + value;
            File.WriteAllLines(Path.Combine(Folder(PLA, ELA), "memory.txt"), lines);
            return true;
        }

        internal static string Address(byte Ln, int Cell) { return Ln + " " + Cell; }

        private static double Number(string text) { return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture); }

        internal static bool ToBool(string text)
        {
            bool logic;
            return bool.TryParse(text, out logic) ? logic : Number(text) != 0;
        }

        internal static short ToShort(string text) { return unchecked((short)(long)Number(text)); }

        internal static int ToInt(string text) { return unchecked((int)(long)Number(text)); }

        internal static float ToFloat(string text) { return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture); }

        internal static string Text(object value)
        {
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
