/*
 * Moves controller variables between the controller, its data files and JSON or BPac output, with
 * prompts and a progress bar on the main window. GetLn or GetLnFile finds the ln, and
 * GetAllVariables builds a VariableItem list from a data file. ReadAllVariables then fills in the
 * values, and CreateVariablesJson saves them. Loading goes the other way: ReadJSONFile,
 * JSONFileToVars, then CompareVariables against a freshly built list, then WriteAllVariables and
 * ReadAndConfirm. All state is static and shared. Init must set mainW before any progress or load
 * call, and ReadVersion sets activePartition, revision and build, which GetLn, GetFile and
 * CreateVariablesJson use.
 */
using EXOFileLoader;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using SettingsBPacHandler;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ExoConfig.Support;
using EXO;

namespace ReadSaveSettingsVPac
{
    /// <summary>
    /// All members are static, so the class holds one shared state for the whole program: the
    /// window, the active partition and the version read from the controller.
    /// </summary>
    class Common
    {
        /// <summary>
        /// Set by Init. Every method that moves the progress bar or builds a LoadHelper
        /// dereferences it, so Init has to run first.
        /// </summary>
        public static MainWindow mainW;
        /// <summary>
        /// Mapped to and from open flags by GetFileEncodingInflag and GetOutflagFileEncoding. OEM
        /// and Ascii share one flag, so OEM cannot be told apart after a round trip.
        /// </summary>
        public enum FileEncoding
        {
            None = 0,
            Ascii = 1,
            OEM = 2,
            UTF8 = 3,
            UTF16 = 4
        }
        /// <summary>
        /// Filled by ReadVersion and split into version parts by CreateVariablesJson, which expects
        /// the shape major.minor-x-y.
        /// </summary>
        public static string revision = "";
        /// <summary>
        /// Filled by ReadVersion; CreateVariablesJson writes it into the JSON only when it is
        /// nonzero.
        /// </summary>
        public static int build = 0;
        /// <summary>
        /// Read from the controller by ReadVersion, then passed as the partition number by GetLn,
        /// GetFile and ReadVersion's own later calls.
        /// </summary>
        public static short activePartition = 0;
        /// <summary>
        /// SetDomain changes the domain of this shared context, and TranslatePath resolves every
        /// virtual path through it, so the domain set last decides where files go.
        /// </summary>
        public static readonly DomainCx CurrentDomainCx = new DomainCx();


        public static void Init(MainWindow main)
        {
            mainW = main;
        }


        /// <summary>
        /// Finds the ln of the data file that belongs to a file name. A ".dpe" name is looked up as
        /// ".cdp" and any other name as ".ctx", using the part before the first dot. The file name
        /// must contain a dot, or indexing the split throws. It returns false when the controller
        /// reports ln 0 or a value above 255.
        /// </summary>
        internal static bool GetLn(byte PLA, byte ELA, UIntPtr port, string path, string filename, out byte OutLn)
        {
            OutLn = 0;
            uint fileNumber, err;
            int ln;

            FileLoader loader = new FileLoader();
            loader.PLA = PLA;
            loader.ELA = ELA;
            // The port arrives as a UIntPtr; it goes through UInt64 and long to become the IntPtr
            // that the loader takes.
            loader.EXOlinePort = (IntPtr)(long)port.ToUInt64();
            loader.PartitionNumber = (byte)Common.activePartition;

            // Example: "Boiler.dpe" looks up "Boiler.cdp" and "Boiler.txt" looks up "Boiler.ctx".
            // Only the first two dot parts count, so "a.b.dpe" sees "b", takes the .ctx branch and
            // looks up "a.ctx".
            if (filename.Split('.')[1].ToLower() == "dpe")
            {
                fileNumber = loader.GetFileNumber(filename.Split('.')[0] + ".cdp");
            }
            else
            {
                fileNumber = loader.GetFileNumber(filename.Split('.')[0] + ".ctx");
            }

            // The loader is released before the attribute query, because only the file number is
            // needed from it. The query then goes straight through EXOcom on the same port.
            loader.Dispose();

            err = 0;
            ln = 0;
            // The attribute is read into ln. err is not checked, so only the returned ln decides
            // the result.
            EXOcom.GetFileAttrH(PLA, ELA, (byte)Common.activePartition, (int)fileNumber, 6102, ref ln, 0x80000000, ref err, "", port);

            if (ln > 255 || ln == 0)
            {
                return false;
            }
            else
            {
                // 127 is mapped back to 1. VarToBPac does the reverse and writes ln 1 strings
                // under 127, so the two stay in step.
                if (ln == 127)
                {
                    OutLn = 1;
                }
                else
                {
                    OutLn = Convert.ToByte(ln);
                }
                return true;
            }
        }
        /// <summary>
        /// Follows the same result rules as GetLn, but the ln comes from the file on disk through
        /// EXOnameSupport rather than from the controller, and no port is used.
        /// </summary>
        internal static bool GetLnFile(byte PLA, byte ELA, string path, string filename, out byte OutLn)
        {
            OutLn = 0;
            ushort ln;
            // texts.txe is matched without regard to case and always gets ln 1 with no lookup.
            if (filename.ToLower() == "texts.txe")
            {
                ln = 1;
            }
            else
            {
                EXOnameSupport.GetFileLn(path, filename, PLA, ELA, out ln);
            }

            // ln is a ushort, so 0 and every value from 256 to 65535 are rejected. Values from 1
            // to 255 convert to a byte without loss.
            if (ln > 255 || ln == 0)
            {
                return false;
            }
            else
            {
                OutLn = Convert.ToByte(ln);
                return true;
            }
        }
        /// <summary>
        /// Copies a controller file to path\filename. It returns false when the loader reports
        /// uint.MaxValue as the file number, and true once the move has finished. An exception from
        /// the move reaches the caller after the loader is disposed.
        /// </summary>
        internal static bool GetFile(byte PLA, byte ELA, UIntPtr port, string path, string filename)
        {
            FileLoader loader = new FileLoader();
            loader.PLA = PLA;
            loader.ELA = ELA;
            loader.EXOlinePort = (IntPtr)(long)port.ToUInt64();
            loader.PartitionNumber = (byte)Common.activePartition;
            uint filenumber = loader.GetFileNumber(filename);
            if (filenumber != uint.MaxValue)
            {
                // The callback reports transfer progress through the main window, so mainW must
                // already be set by Init.
                LoadHelper helper = new LoadHelper(mainW);
                loader.ProgressCallback = helper;
                try
                {
                    loader.MoveFromController(path + "\\" + filename, filenumber);
                }
                finally
                {
                    loader.Dispose();
                }
                return true;
            }
            // The not-found case disposes here, because the try/finally above only covers the
            // found case.
            loader.Dispose();
            return false;
        }

        /// <summary>
        /// Adds every item to a BPac writer, choosing the call from the two-letter type. Types
        /// ending in V use the plain call, types ending in B the bit call, and $V the string call.
        /// An unknown type leaves retur false and gets the same prompt as a failure.
        /// </summary>
        public static void VarToBPac(List<VariableItem> myVariables, ref SettingsBPacHandler.BPacCreator BpacWrite)
        {
            // The bar rises by one per item, so it ends at the item count.
            mainW.pbar.Maximum = myVariables.Count;
            mainW.pbar.Minimum = 1;
            mainW.pbar.Value = 0;
            foreach (VariableItem item in myVariables)
            {
                mainW.pbar.Value++;
                try
                {
                    bool retur = false;
                    switch (item.type.ToUpper())
                    {
                        case "LV":
                            retur = BpacWrite.AddNewVariableRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_LVar, item.lValue, true, false);
                            break;
                        case "LB":
                            retur = BpacWrite.AddNewVariableBitRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_LVar, item.lValue, true, false);
                            break;
                        case "XV":
                            retur = BpacWrite.AddNewVariableRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_XVar, item.xValue, true, false);
                            break;
                        case "XB":
                            retur = BpacWrite.AddNewVariableBitRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_XVar, item.xValue, true, false);
                            break;
                        case "IV":
                            retur = BpacWrite.AddNewVariableRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_IVar, item.iValue, true, false);
                            break;
                        case "IB":
                            retur = BpacWrite.AddNewVariableBitRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_IVar, item.iValue, true, false);
                            break;
                        case "RV":
                            retur = BpacWrite.AddNewVariableRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_RVar, item.rValue, true, false);
                            break;
                        case "RB":
                            retur = BpacWrite.AddNewVariableBitRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_RVar, item.rValue, true, false);
                            break;
                        case "HV":
                            retur = BpacWrite.AddNewVariableRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_HVar, item.hValue, true, false);
                            break;
                        case "HB":
                            retur = BpacWrite.AddNewVariableBitRightDataTypes(item.name, (short)item.ln, (short)item.cell, Bpac_DataType.Bpac_Type_HVar, item.hValue, true, false);
                            break;
                        case "$V":
                            // A $V item with ln 1 is written under ln 127, and GetLn turns 127
                            // back into 1 when reading.
                            if (item.ln == 1)
                            {
                                retur = BpacWrite.AddNewVariableStringRightDataTypes(item.name, 127, (short)item.cell, item.sValue, item.sLength, true, false);
                            }
                            else
                            {
                                retur = BpacWrite.AddNewVariableStringRightDataTypes(item.name, (short)item.ln, (short)item.cell, item.sValue, item.sLength, true, false);
                            }
                            break;
                    }
                    // Yes ends the whole export at once, and items already added stay in the
                    // writer. No moves on to the next item.
                    if (!retur)
                    {
                        if (MessageBox.Show("Something went wrong with variable \"" + item.name + "\"\r\nStop?", "Stop?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
                catch
                {
                    // An exception from the writer gets the same prompt and the same Yes/No effect
                    // as a false result.
                    if (MessageBox.Show("Something went wrong with variable \"" + item.name + "\"\r\nStop?", "Stop?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Opens a data file and appends one VariableItem per entry. Only name, type, ln, cell,
        /// comment and sometimes sLength are set; ReadAllVariables fills in the values later.
        /// varInc filters VPac variables by their comment. A file that cannot be opened shows
        /// "Error!" and leaves the list unchanged.
        /// </summary>
        public static void GetAllVariables(List<VariableItem> myVariables, string path, byte ln, string varInc)
        {
            uint error = 0;
            EXOintp1.EXOLFile file = EXOintp1.Create.OpenReadEXOLDataFile(path, 0x80000000, ref error, "", null);
            if (file != null)
            {
                if (file.IsBPac)
                {
                    EXOintp1.BPac bpacFile = (EXOintp1.BPac)file;
                    // cell keeps counting across rows, so it is a running offset over the whole
                    // body. Example: with ruler L, I, R, row 0 gets cells 0, 1, 3 and row 1 gets
                    // cells 7, 8, 10.
                    int cell = 0;
                    int row = 0;
                    foreach (EXOintp1.BPacRow item in bpacFile.Body)
                    {
                        foreach (EXOintp1.BPacColumn column in bpacFile.Ruler)
                        {
                            VariableItem newItem = new VariableItem();
                            // Names take the form Records(row).Column, such as Records(2).Temp,
                            // and the type is the column type plus B, such as RB.
                            newItem.name = "Records(" + row.ToString() + ")." + column.Name;
                            newItem.type = column.Type + "B";
                            newItem.ln = ln;
                            newItem.cell = cell;
                            myVariables.Add(newItem);

                            // The step per column type is 1 for L and X, 2 for I, and 4 for R and
                            // H. Any other type adds nothing, so the next field gets the same
                            // cell.
                            switch (column.Type.ToUpper())
                            {
                                case "L":
                                    cell += 1;
                                    break;
                                case "X":
                                    cell += 1;
                                    break;
                                case "I":
                                    cell += 2;
                                    break;
                                case "R":
                                    cell += 4;
                                    break;
                                case "H":
                                    cell += 4;
                                    break;
                            }
                        }
                        row++;
                    }
                }

                if (file.IsVPac)
                {
                    foreach (EXOintp1.Variable item in ((EXOintp1.VPac)file).Variables)
                    {
                        // If the path contains aladata.dpe (in any case), only variables whose
                        // names contain _DelayValue or _DelayUnit are taken. varInc is ignored in
                        // this branch, and sLength is not set.
                        if (path.ToLower().Contains("aladata.dpe"))
                        {
                            if (item.Name.Contains("_DelayValue") || item.Name.Contains("_DelayUnit"))
                            {
                                VariableItem newItem = new VariableItem();
                                newItem.name = item.Name;
                                newItem.type = item.Type + "V";
                                newItem.ln = ln;
                                newItem.cell = item.CellNo;
                                newItem.comment = item.Comment;
                                myVariables.Add(newItem);
                            }
                        }
                        else
                        {
                            // An empty varInc takes every variable; otherwise the comment must
                            // contain varInc.
                            if (varInc == "" || item.Comment.Contains(varInc))
                            {
                                VariableItem newItem = new VariableItem();
                                newItem.name = item.Name;
                                newItem.type = item.Type + "V";
                                newItem.ln = ln;
                                newItem.cell = item.CellNo;
                                newItem.comment = item.Comment;

                                // The marker is removed from the kept comment, with its leading
                                // space when one is there. Example: comment "Setpoint #S" with
                                // varInc "#S" becomes "Setpoint". Replace removes every occurrence
                                // of the chosen form.
                                if (varInc != "")
                                {
                                    if (item.Comment.Contains(" " + varInc))
                                    {
                                        newItem.comment = item.Comment.Replace(" " + varInc, "");
                                    }
                                    else
                                    {
                                        newItem.comment = item.Comment.Replace(varInc, "");
                                    }
                                }

                                newItem.sLength = item.StrLen;
                                myVariables.Add(newItem);
                            }
                        }
                    }
                }
            }
            else
            {
                // Nothing is added in this case, so the caller's list stays as it was.
                MessageBox.Show("Error!");
            }
        }

        /// <summary>
        /// The order of calls matters. The partition number is read first into activePartition, and
        /// the next two calls use it to fetch revision and build. Errors gather in verErrors but
        /// are not checked here.
        /// </summary>
        internal static void ReadVersion(byte PLA, byte ELA, UIntPtr port)
        {
            uint verErrors = 0;
            EXOcom.RILV(PLA, ELA, 241, 88, ref Common.activePartition, 0x80000000, ref verErrors, "", port);
            EXOcom.GetPartAttrS(PLA, ELA, (byte)Common.activePartition, 109, ref Common.revision, 0x80000000, ref verErrors, "", port);
            EXOcom.GetPartAttrH(PLA, ELA, (byte)Common.activePartition, 7001, ref Common.build, 0x80000000, ref verErrors, "", port);
        }

        /// <summary>
        /// Reads each item's current value from the controller into the value field that matches
        /// its type. Items with a reported error are removed, and so are all items after the user
        /// chooses to stop. Afterwards the list holds only items that were read.
        /// </summary>
        internal static void ReadAllVariables(List<VariableItem> myVariables, byte PLA, byte ELA, UIntPtr port)
        {
            uint var_error = 0;
            // Once this is true, the loop still walks the rest of the list but only collects
            // indexes for removal, so the progress bar still reaches the end.
            bool stopRead = false;
            List<int> RemoveThese = new List<int>();

            mainW.pbar.Maximum = myVariables.Count;
            mainW.pbar.Minimum = 1;
            mainW.pbar.Value = 0;
            foreach (VariableItem item in myVariables)
            {
                mainW.pbar.Value++;
                try
                {
                    if (!stopRead)
                    {
                        switch (item.type.ToUpper())
                        {
                            case "LV":
                                bool lResult = false;
                                EXOcom.RLVP(PLA, ELA, item.ln, item.cell, ref lResult, 0x80000000, ref var_error, "", port);
                                item.lValue = lResult;
                                break;
                            case "LB":
                                short lbResult = 0;
                                EXOcom.RXLB(PLA, ELA, item.ln, item.cell, ref lbResult, 0x80000000, ref var_error, "", port);
                                // Only the lowest bit of the word counts: 1 or 3 give true, and 0
                                // or 2 give false.
                                item.lValue = ((lbResult & 0x0001) == 0x0001) ? true : false;
                                break;
                            case "XV":
                                short xResult = 0;
                                EXOcom.RXLV(PLA, ELA, item.ln, item.cell, ref xResult, 0x80000000, ref var_error, "", port);
                                item.xValue = xResult;
                                break;
                            case "XB":
                                short xbResult = 0;
                                EXOcom.RXLB(PLA, ELA, item.ln, item.cell, ref xbResult, 0x80000000, ref var_error, "", port);
                                item.xValue = xbResult;
                                break;
                            case "IV":
                                short iResult = 0;
                                EXOcom.RILV(PLA, ELA, item.ln, item.cell, ref iResult, 0x80000000, ref var_error, "", port);
                                item.iValue = iResult;
                                break;
                            case "IB":
                                short ibResult = 0;
                                EXOcom.RILB(PLA, ELA, item.ln, item.cell, ref ibResult, 0x80000000, ref var_error, "", port);
                                item.iValue = ibResult;
                                break;
                            case "RV":
                                float rResult = 0;
                                EXOcom.RRVP(PLA, ELA, item.ln, item.cell, ref rResult, 0x80000000, ref var_error, "", port);
                                item.rValue = rResult;
                                break;
                            case "RB":
                                float rbResult = 0;
                                EXOcom.RRLB(PLA, ELA, item.ln, item.cell, ref rbResult, 0x80000000, ref var_error, "", port);
                                item.rValue = rbResult;
                                break;
                            case "HV":
                                int hResult = 0;
                                EXOcom.RHLV(PLA, ELA, item.ln, item.cell, ref hResult, 0x80000000, ref var_error, "", port);
                                item.hValue = hResult;
                                break;
                            case "HB":
                                int hbResult = 0;
                                EXOcom.RHLB(PLA, ELA, item.ln, item.cell, ref hbResult, 0x80000000, ref var_error, "", port);
                                item.hValue = hbResult;
                                break;
                            case "$V":
                                string sResult = "";
                                // ln 1 strings are read from the label table with the cell as a
                                // byte index. A cell of 256 or more is refused by setting the
                                // error code, which brings up the prompt below.
                                if (item.ln == 1)
                                {
                                    if (item.cell < 256)
                                    {
                                        EXOcom.RSLV(PLA, ELA, (byte)item.cell, 0, EXOcom.DataClass.LabelTable, ref sResult, 1, 0x80000000, ref var_error, "", port);
                                    }
                                    else
                                    {
                                        var_error = 1;
                                    }
                                }
                                else
                                {
                                    EXOcom.RSLV(PLA, ELA, item.ln, item.cell, ref sResult, 0x80000000, ref var_error, "", port);
                                }
                                item.sValue = sResult;
                                break;
                        }

                        // The item is dropped whether or not the user stops. Answering Yes also
                        // drops every item after it.
                        if (var_error != 0)
                        {
                            if (MessageBox.Show("Can't read the variable \"" + item.name + "\"\r\nStop read?", "Stop read?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                stopRead = true;
                            }
                            //Something went wrong! Remove this variable from the list.
                            RemoveThese.Add(myVariables.IndexOf(item));
                        }
                    }
                    else
                    {
                        //Stop read. Remove this variable from the list.
                        RemoveThese.Add(myVariables.IndexOf(item));
                    }
                }
                catch
                {
                    if (MessageBox.Show("Can't read the variable \"" + item.name + "\"\r\nStop read?", "Stop read?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        stopRead = true;
                    }
                    //Something went wrong! Remove this variable from the list.
                    RemoveThese.Add(myVariables.IndexOf(item));
                }
            }
            //Remove the variables which didn't open
            for (int i = RemoveThese.Count - 1; i >= 0; i--)
            {
                // Indexes were collected in list order, so removing from the last one back keeps
                // the earlier indexes valid.
                myVariables.RemoveAt(RemoveThese[i]);
            }
        }

        /// <summary>
        /// Reads each item back and compares it with the value held in the list, prompting on a
        /// read error and on a mismatch. The list is never changed, and Yes to any prompt ends the
        /// check.
        /// </summary>
        internal static void ReadAndConfirm(List<VariableItem> myVariables, byte PLA, byte ELA, UIntPtr port)
        {
            uint var_error = 0;

            mainW.pbar.Maximum = myVariables.Count;
            mainW.pbar.Minimum = 1;
            mainW.pbar.Value = 0;
            foreach (VariableItem item in myVariables)
            {
                mainW.pbar.Value++;
                try
                {
                    bool wrong = false;
                    string wrongValue = "";
                    switch (item.type.ToUpper())
                    {
                        case "LV":
                            bool lResult = false;
                            EXOcom.RLVP(PLA, ELA, item.ln, item.cell, ref lResult, 0x80000000, ref var_error, "", port);
                            if (item.lValue != lResult)
                            {
                                wrong = true;
                                wrongValue = lResult.ToString();
                            }
                            break;
                        case "LB":
                            short lbResult = 0;
                            EXOcom.RXLB(PLA, ELA, item.ln, item.cell, ref lbResult, 0x80000000, ref var_error, "", port);
                            // As in ReadAllVariables, only the lowest bit of the word is compared.
                            bool confirmLb = ((lbResult & 0x0001) == 0x0001) ? true : false;
                            if (item.lValue != confirmLb)
                            {
                                wrong = true;
                                wrongValue = confirmLb.ToString();
                            }
                            break;
                        case "XV":
                            short xResult = 0;
                            EXOcom.RXLV(PLA, ELA, item.ln, item.cell, ref xResult, 0x80000000, ref var_error, "", port);
                            if (item.xValue != xResult)
                            {
                                wrong = true;
                                wrongValue = xResult.ToString();
                            }
                            break;
                        case "XB":
                            short xbResult = 0;
                            EXOcom.RXLB(PLA, ELA, item.ln, item.cell, ref xbResult, 0x80000000, ref var_error, "", port);
                            if (item.xValue != xbResult)
                            {
                                wrong = true;
                                wrongValue = xbResult.ToString();
                            }
                            break;
                        case "IV":
                            short iResult = 0;
                            EXOcom.RILV(PLA, ELA, item.ln, item.cell, ref iResult, 0x80000000, ref var_error, "", port);
                            if (item.iValue != iResult)
                            {
                                wrong = true;
                                wrongValue = iResult.ToString();
                            }
                            break;
                        case "IB":
                            short ibResult = 0;
                            EXOcom.RILB(PLA, ELA, item.ln, item.cell, ref ibResult, 0x80000000, ref var_error, "", port);
                            if (item.iValue != ibResult)
                            {
                                wrong = true;
                                wrongValue = ibResult.ToString();
                            }
                            break;
                        case "RV":
                            float rResult = 0;
                            EXOcom.RRVP(PLA, ELA, item.ln, item.cell, ref rResult, 0x80000000, ref var_error, "", port);
                            // Floats are compared exactly, so a value that comes back even
                            // slightly different counts as a mismatch.
                            if (item.rValue != rResult)
                            {
                                wrong = true;
                                wrongValue = rResult.ToString();
                            }
                            break;
                        case "RB":
                            float rbResult = 0;
                            EXOcom.RRLB(PLA, ELA, item.ln, item.cell, ref rbResult, 0x80000000, ref var_error, "", port);
                            if (item.rValue != rbResult)
                            {
                                wrong = true;
                                wrongValue = rbResult.ToString();
                            }
                            break;
                        case "HV":
                            int hResult = 0;
                            EXOcom.RHLV(PLA, ELA, item.ln, item.cell, ref hResult, 0x80000000, ref var_error, "", port);
                            if (item.hValue != hResult)
                            {
                                wrong = true;
                                wrongValue = hResult.ToString();
                            }
                            break;
                        case "HB":
                            int hbResult = 0;
                            EXOcom.RHLB(PLA, ELA, item.ln, item.cell, ref hbResult, 0x80000000, ref var_error, "", port);
                            if (item.hValue != hbResult)
                            {
                                wrong = true;
                                wrongValue = hbResult.ToString();
                            }
                            break;
                        case "$V":
                            string sResult = "";
                            if (item.ln == 1)
                            {
                                if (item.cell < 256)
                                {
                                    EXOcom.RSLV(PLA, ELA, (byte)item.cell, 0, EXOcom.DataClass.LabelTable, ref sResult, 1, 0x80000000, ref var_error, "", port);
                                }
                                else
                                {
                                    var_error = 1;
                                }
                            }
                            else
                            {
                                EXOcom.RSLV(PLA, ELA, item.ln, item.cell, ref sResult, 0x80000000, ref var_error, "", port);
                            }
                            if (item.sValue != sResult)
                            {
                                wrong = true;
                                wrongValue = sResult;
                            }
                            break;
                    }

                    // A read error and a mismatch are checked one after the other, so one item can
                    // raise two prompts.
                    if (var_error != 0)
                    {
                        if (MessageBox.Show("Can't read the variable \"" + item.name + "\"\r\nStop confirming values?", "Stop confirming values?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    if (wrong)
                    {
                        // The message shows the controller value first and the stored value, taken
                        // from GetValue, second.
                        if (MessageBox.Show("The variable \"" + item.name + "\"has not same value!\r\nCurrent value: " + wrongValue + "\r\nShould be: " + item.GetValue() + "\r\nStop confirming values?", "Stop confirming values?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
                catch
                {
                    if (MessageBox.Show("Can't read the variable \"" + item.name + "\"\r\nStop read?", "Stop read?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each item's value to the controller with the set call for its type, the reverse
        /// of ReadAllVariables. Failed items stay in the list. Yes to a prompt skips all remaining
        /// items, and No moves on.
        /// </summary>
        internal static void WriteAllVariables(List<VariableItem> myVariables, byte PLA, byte ELA, UIntPtr port)
        {
            uint var_error = 0;
            mainW.pbar.Maximum = myVariables.Count;
            mainW.pbar.Minimum = 1;
            mainW.pbar.Value = 0;
            foreach (VariableItem item in myVariables)
            {
                mainW.pbar.Value++;
                try
                {
                    switch (item.type.ToUpper())
                    {
                        case "LV":
                            EXOcom.SLVP(PLA, ELA, item.ln, item.cell, item.lValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "LB":
                            // The bool is sent as a short: 1 for true and 0 for false.
                            EXOcom.SXLB(PLA, ELA, item.ln, item.cell, Convert.ToInt16(item.lValue), 0x80000000, ref var_error, "", port);
                            break;
                        case "XV":
                            EXOcom.SXLV(PLA, ELA, item.ln, item.cell, item.xValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "XB":
                            EXOcom.SXLB(PLA, ELA, item.ln, item.cell, item.xValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "IV":
                            EXOcom.SILV(PLA, ELA, item.ln, item.cell, item.iValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "IB":
                            EXOcom.SILB(PLA, ELA, item.ln, item.cell, item.iValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "RV":
                            EXOcom.SRVP(PLA, ELA, item.ln, item.cell, item.rValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "RB":
                            EXOcom.SRLB(PLA, ELA, item.ln, item.cell, item.rValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "HV":
                            EXOcom.SHLV(PLA, ELA, item.ln, item.cell, item.hValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "HB":
                            EXOcom.SHLB(PLA, ELA, item.ln, item.cell, item.hValue, 0x80000000, ref var_error, "", port);
                            break;
                        case "$V":
                            // The label table rule from reading applies here too: ln 1 with a cell
                            // of 256 or more is refused before any call is made.
                            if (item.ln == 1)
                            {
                                if (item.cell < 256)
                                {
                                    EXOcom.SSLV(PLA, ELA, (byte)item.cell, 0, EXOcom.DataClass.LabelTable, item.sValue, 1, 0x80000000, ref var_error, "", port);
                                }
                                else
                                {
                                    var_error = 1;
                                }
                            }
                            else
                            {
                                EXOcom.SSLV(PLA, ELA, item.ln, item.cell, item.sValue, 0x80000000, ref var_error, "", port);
                            }
                            break;
                    }

                    if (var_error != 0)
                    {
                        if (MessageBox.Show("Can't write the variable \"" + item.name + "\"\r\nStop write?", "Stop write?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }
                catch
                {
                    if (MessageBox.Show("Can't write the variable \"" + item.name + "\"\r\nStop write?", "Stop write?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Sets one logic variable given as "ln,cell" text, such as "12,5" for ln 12 and cell 5. An
        /// empty string does nothing. A missing comma, a non-number, or a value outside 0 to 255
        /// throws and ends in the same message as a controller error.
        /// </summary>
        internal static void WriteIndication(string variable, byte PLA, byte ELA, UIntPtr port, bool indication)
        {
            if (variable != "")
            {
                uint var_error = 0;
                try
                {
                    string lnString = variable.Split(',')[0];
                    string cellString = variable.Split(',')[1];

                    byte ln = Convert.ToByte(lnString);
                    byte cell = Convert.ToByte(cellString);

                    EXOcom.SLVP(PLA, ELA, ln, cell, indication, 0x80000000, ref var_error, "", port);
                    if (var_error != 0)
                    {
                        MessageBox.Show("Can't write the write indication variable");
                    }
                }
                catch
                {
                    MessageBox.Show("Can't write the write indication variable");
                }
            }
        }


        #region JSON
        /// <summary>
        /// Saves the list as JSON with a Version object and a Variables array, one entry per item.
        /// It returns false for a blank path or a null list, and otherwise whatever WriteJSONfile
        /// returns.
        /// </summary>
        internal static bool CreateVariablesJson(string path, List<VariableItem> vars)
        {
            // Step 1: Validate arguments
            if (string.IsNullOrWhiteSpace(path) || vars == null)
                return false;

            // Step 2: Construct json objects
            JsonObject jRoot = new JsonObject();

            JsonObject jVer = new JsonObject();
            // revision must look like "3.2-1-05", which gives Major 3, Minor 2, NonBeta 1 and
            // Revision 5. A missing part, or one that does not fit a byte, throws, and the
            // exception is not caught here.
            string[] verSplit = revision.Split('-');
            jVer["Version"] = revision;
            jVer["Minor"] = byte.Parse(verSplit[0].Split('.')[1]);
            jVer["Major"] = byte.Parse(verSplit[0].Split('.')[0]);
            jVer["NonBeta"] = byte.Parse(verSplit[1]);
            jVer["Revision"] = byte.Parse(verSplit[2]);
            if (build != 0)
            {
                jVer["Build"] = build;
            }

            jRoot["Version"] = jVer;

            JsonArray jVars = new JsonArray();

            foreach (VariableItem item in vars)
            {
                JsonObject jVar = new JsonObject();

                jVar["Name"] = item.name;
                jVar["Type"] = item.type;
                jVar["Ln"] = item.ln;
                jVar["Cell/Addr"] = item.cell;

                // The stored Value is whatever GetValue returns. JSONFileToVars reads it back with
                // ToString and parses it by type.
                jVar["Value"] = item.GetValue();
                // The comment is left out when it is null or is the single ellipsis character.
                if (item.comment != "…" && item.comment != null)
                {
                    jVar["Comment"] = item.comment;
                }
                jVars.Add(jVar);
            }

            jRoot["Variables"] = jVars;

            // Step 3: Write to file
            return WriteJSONfile(jRoot, path, true);
        }

        /// <summary>
        /// With pretty print, the JSON is built in memory and written through EXOfile with the same
        /// flag that GetFileEncodingInflag gives for UTF-8. Without it, the compact text goes
        /// through WriteFileString. The result is true when the file was written, and false when
        /// it cannot be opened.
        /// </summary>
        internal static bool WriteJSONfile(JsonObject json, string path, bool prettyPrint = false)
        {
            bool saveTo = false;

            if (prettyPrint)
            {
                uint err = 0;
                // StreamWriter -> MemoryStream -> byte[]
                using (var msBuffer = new MemoryStream())
                using (var sbWriter = new StreamWriter(msBuffer))
                {
                    // jWriter writes into sbWriter, whose default encoding is UTF-8 without a byte
                    // order mark, so the bytes in msBuffer are UTF-8 text.
                    var jWriter = new JsonTextWriter(sbWriter);
                    jWriter.PrettyPrint = true;

                    // Request Jayrock writer (for pretty print output)
                    JsonConvert.Export(json, jWriter);

                    // Ensure remaining jRequest output is flushed to stream
                    jWriter.Flush();

                    // Ensure directory and file are created
                    EnsureDirectory(path);
                    // The path is translated again here because EnsureDirectory only changes its
                    // own copy of the string.
                    EXOfile file = EXOfile.OpenWrite(TranslatePath(path), 0x20200000, ref err, "");
                    // Write to file
                    if (file != null)
                    {
                        // GetBuffer returns the whole internal array, which can be longer than the
                        // data, so the length comes from msBuffer.Length.
                        saveTo = Common.WriteFileBuffer(msBuffer.GetBuffer(), (uint)msBuffer.Length, file);
                        file.Close();
                    }
                    jWriter.Close();
                    sbWriter.Close();
                }
            }
            else
            {
                // Write to file
                // Step 3: Serialize JSON and save file
                saveTo = WriteFileString(json.ToString(), path, FileEncoding.UTF8);
            }

            return saveTo;
        }


        /// <summary>
        /// Returns an empty JsonObject for a blank or missing file, so JSONFileToVars then reports
        /// a missing Variables field instead of meeting null. The path is used as given, without
        /// TranslatePath. A root that is not a JSON object makes the cast throw; the finally still
        /// closes both readers.
        /// </summary>
        internal static JsonObject ReadJSONFile(string file)
        {
            JsonObject jRoot = new JsonObject();

            if (!string.IsNullOrWhiteSpace(file))
            {
                if (!EXOfile.FileExists(file)) return jRoot;

                var objJstream = new StreamReader(file);
                JsonTextReader objJson = new JsonTextReader(objJstream);
                try
                {
                    jRoot = (JsonObject)JsonConvert.Import(objJson);
                }
                finally
                {
                    objJson.Close();
                    objJstream.Close();
                }
            }

            return jRoot;
        }

        /// <summary>
        /// Appends an item for each entry in the Variables array that has a Name. Items already
        /// added stay in the list when the user stops.
        /// </summary>
        internal static void JSONFileToVars(JsonObject jRoot, List<VariableItem> vars)
        {
            if (jRoot.Contains("Variables"))
            {
                // Each element is cast to JsonObject as the loop runs, outside the per-item try,
                // so an element of another kind throws to the caller.
                foreach (JsonObject jVariable in jRoot["Variables"] as JsonArray)
                {
                    if (jVariable.Contains("Name"))
                    {
                        VariableItem item = new VariableItem();
                        try
                        {
                            item.name = jVariable["Name"].ToString();
                            item.type = jVariable["Type"].ToString();
                            // ln must fit a byte and cell an int. Both are parsed with the current
                            // culture.
                            item.ln = byte.Parse(jVariable["Ln"].ToString());
                            item.cell = int.Parse(jVariable["Cell/Addr"].ToString());

                            // The V and B forms of each base type share one parser. For a type not
                            // listed, every value field keeps its default, but the item is still
                            // added.
                            switch (jVariable["Type"].ToString().ToUpper())
                            {
                                case "LV":
                                case "LB":
                                    item.lValue = bool.Parse(jVariable["Value"].ToString());
                                    break;
                                case "XV":
                                case "XB":
                                    item.xValue = short.Parse(jVariable["Value"].ToString());
                                    break;
                                case "IV":
                                case "IB":
                                    item.iValue = short.Parse(jVariable["Value"].ToString());
                                    break;
                                case "RV":
                                case "RB":
                                    // Only floats use the invariant culture, so a dot as the
                                    // decimal separator works whatever the system setting.
                                    item.rValue = float.Parse(jVariable["Value"].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
                                    break;
                                case "HV":
                                case "HB":
                                    item.hValue = int.Parse(jVariable["Value"].ToString());
                                    break;
                                case "$V":
                                case "$B":
                                    item.sValue = jVariable["Value"].ToString();
                                    break;
                            }
                            vars.Add(item);
                        }
                        catch
                        {
                            // Yes returns at once and keeps the items added so far. No skips only
                            // this entry.
                            if (MessageBox.Show("Something was wrong with the variable: " + jVariable["Name"].ToString() + "\r\nWill be skipped! Stop?", "Stop?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        // An entry without a Name is skipped after a message, and the loop goes
                        // on.
                        MessageBox.Show("The file don't contains a 'Name' field");
                    }
                }
            }
            else
            {
                MessageBox.Show("The file don't contains a 'Variables' field");
            }
        }

        /// <summary>
        /// Keeps only the loaded items that also exist in CurrentAddr, matching the name exactly
        /// and the type without regard to case, and copies ln and cell from the first match.
        /// Example: loaded "Temp"/"rv" at ln 3 cell 10, against current "Temp"/"RV" at ln 4 cell
        /// 12, is kept with ln 4 cell 12. A loaded "Old" with no match is removed.
        /// </summary>
        public static void CompareVariables(List<VariableItem> CurrentAddr, List<VariableItem> Load)
        {
            List<int> RemoveThese = new List<int>();

            bool found = false;
            foreach (VariableItem add in Load)
            {
                found = false;
                foreach (VariableItem cur in CurrentAddr)
                {
                    if (add.name == cur.name && add.type.ToUpper() == cur.type.ToUpper())
                    {
                        //Same vvariable
                        //Overwrite LN and CELL from the current address
                        add.ln = cur.ln;
                        add.cell = cur.cell;
                        found = true;
                        break;
                    }
                }
                //If was no match then remove it!
                if (!found)
                {
                    RemoveThese.Add(Load.IndexOf(add));
                }
            }

            //Remove not matched variables.
            for (int i = RemoveThese.Count - 1; i >= 0; i--)
            {
                // Indexes are removed from the end back, so the earlier ones stay valid.
                Load.RemoveAt(RemoveThese[i]);
            }
        }
        #endregion
        #region File/Folder functions
        /// <summary>
        /// Writes the first length bytes of content to a file that is already open and returns the
        /// library's result. The caller keeps ownership of the file and closes it.
        /// </summary>
        public static bool WriteFileBuffer(byte[] content, uint length, EXOfile exoFile)
        {
            //Return when all initiated requests are finished and response messages are delivered (both successful and unsuccessful)
            EXOlib.SyncThread();
            uint inflags = 0x10000000;
            uint err = 0;
            return exoFile.WriteBuffer(content, length, inflags, ref err);
        }

        /// <summary>
        /// Creates the directory and the directory structure for a given path
        /// </summary>
        /// <param name="path">Path to directory to check.</param>
        public static void EnsureDirectory(string path)
        {
            // Step 1: Convert from virtual to real (LINX) path
            path = TranslatePath(path);

            // Step 2: Determine whether this is a file or a path, oue to difference in create call
            if (EXOfile.GetFilePart(path).Contains("."))
            {
                // A last segment that contains a dot is taken as a file name, so a folder named
                // like "v1.2" only has its parent created.
                path = EXOfile.GetDirPart(path);
            }

            // Step 3: If it is a path only, or a path of a file - check for existance and create path structure
            if (!EXOfile.FileExists(path))
            {
                // CreateDirectory also makes any missing parent folders.
                System.IO.Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Function to translate a provided path to an actual path for file operations
        /// </summary>
        /// <param name="path">Path to translate to an actual path</param>
        /// <returns></returns>
        public static string TranslatePath(string path)
        {
            // A blank path returns before the sync call.
            if (String.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            //Return when all initiated requests are finished and response messages are delivered (both successful and unsuccessful)
            EXOlib.SyncThread();
            uint err = 0;

            // The translation goes through the shared domain context, and err is not checked.
            string newPath = Common.CurrentDomainCx.TransVirtPath(path, 0, ref err);

            return newPath;
        }

        /// <summary>
        /// Changes the domain for all later TranslatePath calls, including those inside
        /// EnsureDirectory, WriteJSONfile and WriteFileString.
        /// </summary>
        public static void SetDomain(DomainCx.tDomain tDomain)
        {
            Common.CurrentDomainCx.Domain = tDomain;
        }

        /// <summary>
        /// Write string to a file with provided path
        /// </summary>
        /// <param name="content">File content</param>
        /// <param name="path">Absolute path of file</param>
        /// <param name="encoding">File encoding</param>
        /// <returns></returns>
        public static bool WriteFileString(string content, string path, FileEncoding encoding)
        {
            // Unlike the pretty-print path in WriteJSONfile, this does not create missing folders.
            // If OpenWrite returns null, the result is false.
            EXOlib.SyncThread();
            // Translate path into real path
            path = Common.TranslatePath(path);
            uint inflags = Common.GetFileEncodingInflag(encoding);
            uint err = 0;
            EXOfile exoFile = EXOfile.OpenWrite(path, inflags, ref err, "");
            // Create file
            if (exoFile != null)
            {
                // The text is written through the overload that takes an open file, and the file
                // is closed once that write returns.
                bool success = Common.WriteFileString(content, exoFile);
                exoFile.Close();
                exoFile = null;
                return success;
            }
            return false;
        }

        /// <summary>
        /// Write string to existing opened file
        /// </summary>
        /// <param name="content">File content</param>
        /// <param name="exoFile"> Opened file object</param>
        /// <returns></returns>
        public static bool WriteFileString(string content, EXOfile exoFile)
        {
            EXOlib.SyncThread();
            // Write files
            uint inflags = 0x10000000;
            uint err = 0;
            return exoFile.WriteString(content, inflags, ref err);
        }

        /// <summary>
        /// Ascii is checked first and wins even when other bits are set. Otherwise, the 0x00200000
        /// bit selects UTF8 when all bits of 0x20200000 are set, and UTF16 when they are not.
        /// Example: 0x20200000 gives UTF8, 0x00200000 gives UTF16, and 0 gives None. OEM never
        /// comes back from this method.
        /// </summary>
        public static FileEncoding GetOutflagFileEncoding(uint outFlags)
        {
            if ((outFlags & 0x08000000u) == 0x08000000u)
                return FileEncoding.Ascii;
            if ((outFlags & 0x00200000u) == 0x00200000u)
            {
                if ((outFlags & 0x20200000u) == 0x20200000u)
                    return FileEncoding.UTF8;
                else
                    return FileEncoding.UTF16;
            }
            return FileEncoding.None;
        }

        /// <summary>
        /// Gives the open flag for an encoding. None and any undefined value give 0, and Ascii and
        /// OEM share one flag.
        /// </summary>
        private static uint GetFileEncodingInflag(FileEncoding encoding)
        {
            switch (encoding)
            {
                case FileEncoding.None:
                    return 0;
                case FileEncoding.Ascii:
                    return 0x08000000u;
                case FileEncoding.OEM:
                    return 0x08000000u;
                case FileEncoding.UTF8:
                    return 0x20200000u;
                case FileEncoding.UTF16:
                    return 0x00200000u;
                default:
                    return 0;
            }
        }
        #endregion
    }
}
