// Stand-in for the EXO libraries' interpreter helpers: the command line reader (EXO.EXOintp) and
// the EXOL data file reader (EXOintp1). A data file (.dpe) is read in this plain text layout:
//
//   VPac                                       first line: a variable package
//   <Name> <Type> <CellNo> <StrLen> <Comment>  one variable a line; Type is one of L X I R H $,
//                                              the comment is the rest of the line (may be empty)
// or
//   BPac                                       first line: a block package
//   column <Name> <Type>                       one line a column, in order (the Ruler)
//   row<TAB><value><TAB><value>...             one line a row (the Body), a value for each column
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EXO;

namespace EXO.EXOintp
{
    public class CmdLineParam
    {
        public string Name { get; set; }
        public string Arg { get; set; }
    }

    public class CmdLine : List<CmdLineParam>
    {
    }

    public static class Create
    {
        /// <summary>
        /// Splits a command line into NAME=ARG parameters. Double quotes keep spaces and are
        /// dropped; a word without '=' is a parameter with an empty Arg.
        /// </summary>
        public static CmdLine ReadCmdLineString(string CmdLineString, uint InFlags, ref uint OutFlags, string Password, object Callback)
        {
            var result = new CmdLine();
            var word = new StringBuilder();
            bool quoted = false;
            foreach (char c in CmdLineString + " ")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word.Length > 0)
                    {
                        string text = word.ToString();
                        int equals = text.IndexOf('=');
                        result.Add(new CmdLineParam { Name = equals < 0 ? text : text.Substring(0, equals), Arg = equals < 0 ? "" : text.Substring(equals + 1) });
                        word.Clear();
                    }
                }
                else
                {
                    word.Append(c);
                }
            }
            OutFlags = 0;
            return result;
        }
    }
}

namespace EXOintp1
{
    public abstract class EXOLFile
    {
        public bool IsBPac { get { return this is BPac; } }
        public bool IsVPac { get { return this is VPac; } }
    }

    public class VPac : EXOLFile
    {
        public List<Variable> Variables { get; } = new List<Variable>();
    }

    public class Variable
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int CellNo { get; set; }
        public string Comment { get; set; }
        public int StrLen { get; set; }
    }

    public class BPac : EXOLFile
    {
        public List<BPacColumn> Ruler { get; } = new List<BPacColumn>();
        public List<BPacRow> Body { get; } = new List<BPacRow>();
    }

    public class BPacColumn
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class BPacRow
    {
    }

    public static class Create
    {
        /// <summary>OutFlags: 1 the file can't be read, 2 it is not in the data file layout.</summary>
        public static EXOLFile OpenReadEXOLDataFile(string FileName, uint InFlags, ref uint OutFlags, string Password, object Callback)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(Controller.LocalPath(FileName));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                OutFlags = 1;
                return null;
            }
            OutFlags = 2;
            try
            {
                if (lines.Length > 0 && lines[0].Trim() == "VPac")
                {
                    var vpac = new VPac();
                    for (int i = 1; i < lines.Length; i++)
                    {
                        if (lines[i].Trim() == "") continue;
                        string[] fields = lines[i].Split(new[] { ' ' }, 5);
                        if (fields.Length < 4) return null;
                        vpac.Variables.Add(new Variable { Name = fields[0], Type = fields[1], CellNo = int.Parse(fields[2]), StrLen = int.Parse(fields[3]), Comment = fields.Length > 4 ? fields[4] : "" });
                    }
                    OutFlags = 0;
                    return vpac;
                }
                if (lines.Length > 0 && lines[0].Trim() == "BPac")
                {
                    var bpac = new BPac();
                    for (int i = 1; i < lines.Length; i++)
                    {
                        string[] fields = lines[i].Split(' ');
                        if (fields[0] == "column" && fields.Length == 3)
                            bpac.Ruler.Add(new BPacColumn { Name = fields[1], Type = fields[2] });
                        else if (lines[i].Split('\t')[0] == "row")
                            bpac.Body.Add(new BPacRow());
                        else if (lines[i].Trim() != "")
                            return null;
                    }
                    OutFlags = 0;
                    return bpac;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
            }
            return null;
        }
    }
}
