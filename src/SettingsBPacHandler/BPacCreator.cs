using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SettingsBPacHandler
{
    public enum Bpac_DataType
    {
        Bpac_Type_LVar,
        Bpac_Type_XVar,
        Bpac_Type_IVar,
        Bpac_Type_RVar,
        Bpac_Type_HVar
    }

    /// <summary>
    /// Collects setting variables and saves them as a settings BPac: one row per variable with its
    /// name, ln, cell, two-letter type ("RV", "IB", "$V", ...), value and string length. A name can
    /// be added once. The two trailing flags of the Add methods are passed as true, false by every
    /// caller and change nothing here.
    /// </summary>
    public class BPacCreator
    {
        private static readonly string[] Columns = { "Name $", "Ln I", "Cell I", "Type $", "Value $", "Length I" };

        private readonly List<string[]> rows = new List<string[]>();

        public bool AddNewVariableRightDataTypes(string name, short ln, short cell, Bpac_DataType type, bool value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "V", value); }
        public bool AddNewVariableRightDataTypes(string name, short ln, short cell, Bpac_DataType type, short value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "V", value); }
        public bool AddNewVariableRightDataTypes(string name, short ln, short cell, Bpac_DataType type, float value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "V", value); }
        public bool AddNewVariableRightDataTypes(string name, short ln, short cell, Bpac_DataType type, int value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "V", value); }

        public bool AddNewVariableBitRightDataTypes(string name, short ln, short cell, Bpac_DataType type, bool value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "B", value); }
        public bool AddNewVariableBitRightDataTypes(string name, short ln, short cell, Bpac_DataType type, short value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "B", value); }
        public bool AddNewVariableBitRightDataTypes(string name, short ln, short cell, Bpac_DataType type, float value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "B", value); }
        public bool AddNewVariableBitRightDataTypes(string name, short ln, short cell, Bpac_DataType type, int value, bool flag1, bool flag2) { return Add(name, ln, cell, type, "B", value); }

        public bool AddNewVariableStringRightDataTypes(string name, short ln, short cell, string value, int length, bool flag1, bool flag2)
        {
            return AddRow(name, ln, cell, "$V", value, length);
        }

        private bool Add(string name, short ln, short cell, Bpac_DataType type, string kind, object value)
        {
            // The type letters in the order of Bpac_DataType.
            return AddRow(name, ln, cell, "LXIRH"[(int)type] + kind, Convert.ToString(value, CultureInfo.InvariantCulture), 0);
        }

        private bool AddRow(string name, short ln, short cell, string type, string value, int length)
        {
            if (rows.Exists(row => row[0] == name))
            {
                return false;
            }
            rows.Add(new[] { name, ln.ToString(CultureInfo.InvariantCulture), cell.ToString(CultureInfo.InvariantCulture), type, value, length.ToString(CultureInfo.InvariantCulture) });
            return true;
        }

        /// <summary>
        /// Writes the package as a BPac data file: "BPac", a "column &lt;Name&gt; &lt;Type&gt;"
        /// line per column, then a "row" line per variable with the values after tabs.
        /// </summary>
        public void SaveBpacFile(string path)
        {
            var lines = new List<string> { "BPac" };
            foreach (string column in Columns)
            {
                lines.Add("column " + column);
            }
            foreach (string[] row in rows)
            {
                lines.Add("row\t" + string.Join("\t", row));
            }
            File.WriteAllLines(path, lines);
        }
    }
}
