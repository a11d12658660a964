/*
 * This code copies controller variable values between the controller and a JSON file, using the
 * PLA, ELA and PORT values, controller name, path and comma-separated DPac list taken from the
 * command line. Saving fetches each DPac from the controller into the temp folder, or falls back
 * to a revision folder beside the controller path. It collects the DPac variables into
 * myVariablesSave, reads their values and writes them as JSON, and optionally as a .dpe BPac.
 * Loading parses the JSON into myVariablesLoad, rebuilds myVariablesSave the same way, passes both
 * lists to Common.CompareVariables, and writes what remains of myVariablesLoad between two
 * write-indication calls. Both lists are shared fields that are cleared after a completed run, so
 * a later click does not mix in old variables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Jayrock.Json;
using Microsoft.Win32;
using SettingsBPacHandler;

namespace ReadSaveSettingsVPac
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set from the command line in the constructor and passed, with ELA and PORT, to the
        /// Common calls that reach the controller.
        /// </summary>
        public byte PLA;

        public byte ELA;

        public UIntPtr PORT;

        /// <summary>
        /// Names the subfolder under the revision folder where a DPac file is looked for when it
        /// can't be fetched from the controller.
        /// </summary>
        public string controllerName;

        /// <summary>
        /// Its parent folder becomes mainPath when the directory exists, and GetLnFile also
        /// receives it.
        /// </summary>
        public string ControllerPath;

        /// <summary>
        /// Variables collected from the DPacs by GetAllVariables in both handlers. In
        /// ReadFile_Click it is the set that the file's variables are compared with.
        /// </summary>
        public List<VariableItem> myVariablesSave = new List<VariableItem>();

        /// <summary>
        /// Variables parsed from the chosen JSON file; whatever CompareVariables leaves here is
        /// written to the controller.
        /// </summary>
        public List<VariableItem> myVariablesLoad = new List<VariableItem>();

        /// <summary>
        /// Folder that Common.GetFile downloads DPacs into; the download is then read from tempPath
        /// + "\" + name.
        /// </summary>
        public string tempPath;

        /// <summary>
        /// Stays null unless ControllerPath is an existing directory; the fallback revision folder
        /// path starts with it.
        /// </summary>
        public string mainPath;

        public string userPath;

        /// <summary>
        /// The command-line DPac list, with any writesettind(...) entry taken out.
        /// </summary>
        public string DPacs;

        /// <summary>
        /// Stays empty unless the DPac list holds a writesettind(...) entry; it is passed to
        /// WriteIndication before and after values are written.
        /// </summary>
        public string WriteSettIndAddr = "";

        /// <summary>
        /// DPacName and DPacVarInc are parallel by index: entry i holds the file name and the text
        /// that stood inside its parentheses, or "" when there were none.
        /// </summary>
        public string[] DPacName;

        public string[] DPacVarInc;

        /// <summary>
        /// A fresh creator is made for each BPac save, so no earlier variables carry over.
        /// </summary>
        private BPacCreator BpacWrite;

        /// <summary>
        /// If any step throws, the message is shown and the window still opens, with only the
        /// fields set before the failure filled in.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();
                uint outFlags = 0u;
                // The trimmed process command line is parsed by the EXO interpreter and wrapped in
                // CommandLine, whose properties supply the values below.
                CommandLine commandLine = new CommandLine(EXO.EXOintp.Create.ReadCmdLineString(Environment.CommandLine.Trim(), 0u, ref outFlags, "", null));
                PLA = commandLine.Pla;
                ELA = commandLine.Ela;
                PORT = (UIntPtr)commandLine.Port;
                controllerName = commandLine.CName;
                ControllerPath = commandLine.Path;
                tempPath = Path.GetTempPath();
                if (Directory.Exists(ControllerPath))
                {
                    mainPath = Directory.GetParent(ControllerPath).ToString();
                }
                // Without a Dpac argument, DPacs, DPacName and DPacVarInc all stay null.
                if (commandLine.Dpac != null)
                {
                    DPacs = commandLine.Dpac;
                    // Example: "A(5),writesettind(M100),B" gives WriteSettIndAddr "M100" and
                    // leaves "A(5),B". addrEnd holds the index of ")", and Remove also drops the
                    // one character after it, the separating comma; as the last entry, the comma
                    // before it is trimmed instead.
                    if (DPacs.ToLower().Contains("writesettind("))
                    {
                        // Only the lowered copy is searched, so the entry is matched in any letter
                        // case while the removal still works on DPacs itself.
                        int entryStart = DPacs.ToLower().IndexOf("writesettind(");
                        int addrStart = DPacs.IndexOf("(", entryStart) + 1;
                        int addrEnd = DPacs.IndexOf(")", addrStart);
                        WriteSettIndAddr = DPacs.Substring(addrStart, addrEnd - addrStart);
                        DPacs = DPacs.Remove(entryStart, Math.Min(addrEnd + 2, DPacs.Length) - entryStart).TrimEnd(',');
                    }
                    // The list is split twice so that both arrays start with the same entries and
                    // can then be trimmed separately.
                    DPacName = DPacs.Split(',');
                    DPacVarInc = DPacs.Split(',');
                    for (int i = 0; i < DPacName.Length; i++)
                    {
                        // Example: "B(12)" becomes name "B" and DPacVarInc "12", while "A" stays
                        // "A" with DPacVarInc "".
                        if (DPacName[i].Contains('('))
                        {
                            DPacName[i] = DPacName[i].Split('(')[0];
                            DPacVarInc[i] = DPacVarInc[i].Split('(')[1].Replace(")", "");
                        }
                        else
                        {
                            DPacVarInc[i] = "";
                        }
                    }
                }
                // Personal is the user's Documents folder, used as the starting folder of both
                // file dialogs.
                userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Something went wrong!\r\n\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Reads the version, asks for a target file, gathers variables from every DPac, reads
        /// their values, writes the JSON and optionally a BPac, then resets the progress bar, the
        /// status text and myVariablesSave.
        /// </summary>
        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // A controller that can't be read stops the save here, before any dialog
                    // opens; Common.revision and Common.build are used only after this call.
                    Common.ReadVersion(PLA, ELA, PORT);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Can't read version from controller!");
                    return;
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Json files(*.json)|*.json|All files(*.*)|*.*";
                saveFileDialog.InitialDirectory = userPath;
                // Example: revision "1.2" with build 7 suggests "Settings_1.2_build_7", while
                // build 0 suggests "Settings_1.2".
                if (Common.build != 0)
                {
                    saveFileDialog.FileName = "Settings_" + Common.revision + "_build_" + Common.build;
                }
                else
                {
                    saveFileDialog.FileName = "Settings_" + Common.revision;
                }
                if (saveFileDialog.ShowDialog() == true)
                {
                    // A DPac that can't be found, or whose load number can't be read, only shows a
                    // message; the loop goes on and the other DPacs still add their variables.
                    for (int i = 0; i < DPacName.Length; i++)
                    {
                        try
                        {
                            TextBox.Text = "Status: Downloading VPac/BPac from controller (" + (i + 1) + "/" + DPacName.Length + ")";
                            // The DPac is first downloaded from the controller into tempPath; when
                            // GetFile returns false, the copy under mainPath\R<revision without
                            // dots>\<controllerName> is used instead.
                            if (Common.GetFile(PLA, ELA, PORT, tempPath, DPacName[i]))
                            {
                                byte ln;
                                // The load number and the DPac's bracket text go to
                                // GetAllVariables, which adds that DPac's variables to
                                // myVariablesSave.
                                if (Common.GetLn(PLA, ELA, PORT, tempPath, DPacName[i], out ln))
                                {
                                    Common.GetAllVariables(myVariablesSave, tempPath + "\\" + DPacName[i], ln, DPacVarInc[i]);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Can't get Load number on dpac (" + DPacName[i] + ")");
                                }
                            }
                            else
                            {
                                TextBox.Text = "Status: Reading file from folder (" + (i + 1) + "/" + DPacName.Length + ")";
                                // Example: revision "3.10" gives the folder mainPath\R310.
                                string revisionFolder = mainPath + "\\R" + Common.revision.Replace(".", "");
                                if (System.IO.File.Exists(revisionFolder + "\\" + controllerName + "\\" + DPacName[i]))
                                {
                                    byte ln;
                                    // In this branch the load number comes from GetLnFile with
                                    // ControllerPath, not from the connection that GetLn uses.
                                    if (Common.GetLnFile(PLA, ELA, ControllerPath, DPacName[i], out ln))
                                    {
                                        Common.GetAllVariables(myVariablesSave, revisionFolder + "\\" + controllerName + "\\" + DPacName[i], ln, DPacVarInc[i]);
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Can't get Load number on dpac (" + revisionFolder + "\\" + controllerName + "\\" + DPacName[i] + ")");
                                    }
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Can't find dpac (" + revisionFolder + "\\" + controllerName + "\\" + DPacName[i] + ")");
                                }
                            }
                        }
                        catch
                        {
                            // An exception in any DPac throws away every variable gathered so far
                            // and ends the save with no file written.
                            System.Windows.MessageBox.Show("Something went wrong reading the DPac \"" + DPacName[i] + "\"");
                            myVariablesSave.Clear();
                            return;
                        }
                        TextBox.Text = "Status: Idle";
                    }
                    // An empty list here means no DPac gave any variables, so nothing is read from
                    // the controller and no file is written.
                    if (myVariablesSave.Count == 0)
                    {
                        System.Windows.MessageBox.Show("Could not read any variables from the DPacs \"" + DPacs + "\"");
                        return;
                    }
                    TextBox.Text = "Status: Reading values from controller";
                    // Values are read in one pass, only after all DPacs have been parsed.
                    Common.ReadAllVariables(myVariablesSave, PLA, ELA, PORT);
                    TextBox.Text = "Status: Creating json file";
                    try
                    {
                        // A false return is turned into an exception, so that both kinds of
                        // failure reach the same message and reset.
                        if (!Common.CreateVariablesJson(saveFileDialog.FileName, myVariablesSave))
                        {
                            throw new IOException();
                        }
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("The file couldn't be saved (" + saveFileDialog.FileName + ")");
                        TextBox.Text = "Status: Idle";
                        pbar.Value = 0.0;
                        pbar.Maximum = 100.0;
                        myVariablesSave.Clear();
                        return;
                    }
                    if (DPacCheckBox.IsChecked == true)
                    {
                        TextBox.Text = "Status: Saving settings BPac";
                        BpacWrite = new BPacCreator();
                        // The BPac is built from the same list that was just saved to JSON.
                        Common.VarToBPac(myVariablesSave, ref BpacWrite);
                        // Example: "Settings_1.2.json" becomes "Settings_1.2.dpe", and a name
                        // without ".json" just gets ".dpe" appended.
                        string fileName = (saveFileDialog.FileName.EndsWith(".json") ? saveFileDialog.FileName.Replace(".json", ".dpe") : (saveFileDialog.FileName + ".dpe"));
                        BpacWrite.SaveBpacFile(fileName);
                    }
                    TextBox.Text = "Status: Idle";
                    pbar.Value = 0.0;
                    pbar.Maximum = 100.0;
                    myVariablesSave.Clear();
                    System.Windows.MessageBox.Show("Done!");
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Something went wrong!\r\n\r\n" + ex.ToString());
                myVariablesSave.Clear();
                return;
            }
            // Reached only after a completed save, since every other path returns earlier.
            TextBox.Text = "Status: Idle";
            pbar.Value = 0.0;
            pbar.Maximum = 100.0;
            myVariablesSave.Clear();
        }

        /// <summary>
        /// Reads the version, parses the chosen JSON file, gathers the controller's DPac variables
        /// for comparison, writes the matching values, optionally confirms them, then resets the UI
        /// and both lists.
        /// </summary>
        private void ReadFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    Common.ReadVersion(PLA, ELA, PORT);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Can't read version from controller!");
                    return;
                }
                JsonObject jsonObject = new JsonObject();
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Json files(*.json)|*.json|All files(*.*)|*.*";
                openFileDialog.InitialDirectory = userPath;
                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        // A file that fails to parse ends the load here, before any DPac is read.
                        jsonObject = Common.ReadJSONFile(openFileDialog.FileName);
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("Can't read the file \"" + openFileDialog.FileName + "\"");
                        return;
                    }
                    // JSONFileToVars fills myVariablesLoad from the parsed object; if it stays
                    // empty, the load ends before the controller is touched again.
                    Common.JSONFileToVars(jsonObject, myVariablesLoad);
                    if (myVariablesLoad.Count == 0)
                    {
                        TextBox.Text = "Status: Idle";
                        pbar.Value = 0.0;
                        pbar.Maximum = 100.0;
                        myVariablesLoad.Clear();
                        myVariablesSave.Clear();
                        System.Windows.MessageBox.Show("The file does not contain any variables!");
                        return;
                    }
                    // This is the same DPac gathering as in SaveFile_Click, and it builds
                    // myVariablesSave as the set that the file's variables are compared with.
                    for (int i = 0; i < DPacName.Length; i++)
                    {
                        try
                        {
                            TextBox.Text = "Status: Reading VPac/BPac from controller (" + (i + 1) + "/" + DPacName.Length + ")";
                            if (Common.GetFile(PLA, ELA, PORT, tempPath, DPacName[i]))
                            {
                                byte ln;
                                if (Common.GetLn(PLA, ELA, PORT, tempPath, DPacName[i], out ln))
                                {
                                    Common.GetAllVariables(myVariablesSave, tempPath + "\\" + DPacName[i], ln, DPacVarInc[i]);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Can't get Load number on dpac (" + DPacName[i] + ")");
                                }
                            }
                            else
                            {
                                TextBox.Text = "Status: Reading file from folder (" + (i + 1) + "/" + DPacName.Length + ")";
                                string revisionFolder = mainPath + "\\R" + Common.revision.Replace(".", "");
                                if (System.IO.File.Exists(revisionFolder + "\\" + controllerName + "\\" + DPacName[i]))
                                {
                                    byte ln;
                                    if (Common.GetLnFile(PLA, ELA, ControllerPath, DPacName[i], out ln))
                                    {
                                        Common.GetAllVariables(myVariablesSave, revisionFolder + "\\" + controllerName + "\\" + DPacName[i], ln, DPacVarInc[i]);
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("Can't get Load number on dpac (" + revisionFolder + "\\" + controllerName + "\\" + DPacName[i] + ")");
                                    }
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Can't find dpac (" + revisionFolder + "\\" + controllerName + "\\" + DPacName[i] + ")");
                                }
                            }
                        }
                        catch
                        {
                            System.Windows.MessageBox.Show("Something went wrong reading the DPac \"" + DPacName[i] + "\"");
                            myVariablesLoad.Clear();
                            myVariablesSave.Clear();
                            return;
                        }
                        TextBox.Text = "Status: Idle";
                    }
                    // With nothing read from the DPacs there is nothing to compare against, so the
                    // load ends here without a message.
                    if (myVariablesSave.Count == 0)
                    {
                        myVariablesLoad.Clear();
                        return;
                    }
                    TextBox.Text = "Status: Comparing variable names and move over addresses";
                    // Both lists go to CompareVariables; the check after it shows that
                    // myVariablesLoad can come back empty when nothing matches.
                    Common.CompareVariables(myVariablesSave, myVariablesLoad);
                    if (myVariablesLoad.Count == 0)
                    {
                        TextBox.Text = "Status: Idle";
                        pbar.Value = 0.0;
                        pbar.Maximum = 100.0;
                        myVariablesLoad.Clear();
                        myVariablesSave.Clear();
                        System.Windows.MessageBox.Show("Can't find any variables that match");
                        return;
                    }
                    TextBox.Text = "Status: Writing values to controller";
                    // The indication is set to true before the writes and back to false after
                    // them.
                    Common.WriteIndication(WriteSettIndAddr, PLA, ELA, PORT, true);
                    Common.WriteAllVariables(myVariablesLoad, PLA, ELA, PORT);
                    Common.WriteIndication(WriteSettIndAddr, PLA, ELA, PORT, false);
                    TextBox.Text = "Status: Idle";
                    if (Confirm.IsChecked == true)
                    {
                        TextBox.Text = "Status: Confirming write";
                        // ReadAndConfirm runs on the same list that was just written, and only
                        // when the Confirm box is checked.
                        Common.ReadAndConfirm(myVariablesLoad, PLA, ELA, PORT);
                        TextBox.Text = "Status: Idle";
                    }
                    pbar.Value = 0.0;
                    pbar.Maximum = 100.0;
                    myVariablesLoad.Clear();
                    myVariablesSave.Clear();
                    System.Windows.MessageBox.Show("Done!");
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception resets the progress bar, the status text and both lists
                // before the message is shown.
                TextBox.Text = "Status: Idle";
                pbar.Value = 0.0;
                pbar.Maximum = 100.0;
                myVariablesLoad.Clear();
                myVariablesSave.Clear();
                System.Windows.MessageBox.Show("Something went wrong!\r\n\r\n" + ex.ToString());
                return;
            }
            // Reached only after a completed load.
            TextBox.Text = "Status: Idle";
            pbar.Value = 0.0;
            pbar.Maximum = 100.0;
            myVariablesLoad.Clear();
            myVariablesSave.Clear();
        }

        /// <summary>
        /// Hands this window to Common once it has loaded, after the constructor has already filled
        /// the fields from the command line.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Common.Init(this);
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            // DPacs is shown as stored, so any writesettind entry no longer appears in it.
            System.Windows.MessageBox.Show("PORT: " + PORT + "\r\nPLA: " + PLA + "\r\nELA: " + ELA + "\r\nPATH: " + ControllerPath + "\r\nControllerName: " + controllerName + "\r\nDpac: " + DPacs);
        }

        /// <summary>
        /// Closes SaveFile's context menu as soon as this box changes, whichever way it changes.
        /// </summary>
        private void DPacCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SaveFile.ContextMenu.IsOpen = false;
        }

        private void DPacCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveFile.ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Closes ReadFile's context menu as soon as the Confirm box changes, whichever way it
        /// changes.
        /// </summary>
        private void Confirm_Checked(object sender, RoutedEventArgs e)
        {
            ReadFile.ContextMenu.IsOpen = false;
        }

        private void Confirm_Unchecked(object sender, RoutedEventArgs e)
        {
            ReadFile.ContextMenu.IsOpen = false;
        }
    }
    /// <summary>
    /// One variable with a name, a type code, ln, a cell and one value field per type; GetValue
    /// turns the field that matches the type into text.
    /// </summary>
    public class VariableItem
    {
        public string name;

        public string type;

        public byte ln;

        public int cell;

        public bool lValue;

        public short xValue;

        public short iValue;

        public float rValue;

        public int hValue;

        public string sValue;

        public string comment;

        public int sLength;

        public string GetValue()
        {
            if (type == null)
            {
                return "";
            }
            // Type codes are matched in any case: "rv" or "RB" returns rValue in invariant
            // culture, so 1.5 gives "1.5", and an unknown code gives "".
            switch (type.ToUpper())
            {
                case "LV":
                case "LB":
                    return lValue.ToString();
                case "XV":
                case "XB":
                    return xValue.ToString();
                case "IV":
                case "IB":
                    return iValue.ToString();
                case "RV":
                case "RB":
                    return rValue.ToString(CultureInfo.InvariantCulture);
                case "HV":
                case "HB":
                    return hValue.ToString();
                case "$V":
                case "$B":
                    return sValue;
                default:
                    return "";
            }
        }
    }
}
