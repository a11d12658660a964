/*
 * Builds a settings BPac in memory with one variable of each kind and saves it as a .dpe file
 * while the thread runs a Danish culture. It then opens the file again and checks its ruler and
 * its tab-separated rows. The rows show numbers written with a point whatever the thread's
 * culture.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SettingsBPacHandler;
using Xunit;

namespace ReadSaveSettingsVPac.Tests
{
    /// <summary>"Also save settings BPac": the calls Common.VarToBPac makes, then the saved .dpe.</summary>
    public class SettingsBPacTests
    {
        [Fact]
        public void SavedSettingsBPacHoldsARowPerVariable()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // da-DK uses a comma as its decimal separator. The finally puts the old culture back
            // so that later tests keep theirs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                using (var project = new TempProject())
                {
                    string path = Path.Combine(project.Root, "Settings_3.2-1-05.dpe");
                    var bpac = new BPacCreator();

                    Assert.True(bpac.AddNewVariableRightDataTypes("Alarm", (short)10, (short)2, Bpac_DataType.Bpac_Type_LVar, true, true, false));
                    // The bit form is saved with type IB, and the string form below with $V and
                    // its length 20, where every other row shows a length of 0.
                    Assert.True(bpac.AddNewVariableBitRightDataTypes("Records(0).Count", (short)20, (short)1, Bpac_DataType.Bpac_Type_IVar, (short)-3, true, false));
                    Assert.True(bpac.AddNewVariableRightDataTypes("Temp", (short)10, (short)4, Bpac_DataType.Bpac_Type_RVar, 21.5f, true, false));
                    Assert.True(bpac.AddNewVariableRightDataTypes("Total", (short)10, (short)8, Bpac_DataType.Bpac_Type_HVar, 70000, true, false));
                    Assert.True(bpac.AddNewVariableStringRightDataTypes("Title", (short)127, (short)3, "Boiler room", 20, true, false));
                    // A second Temp is refused and not added, so five rows remain.
                    Assert.False(bpac.AddNewVariableRightDataTypes("Temp", (short)10, (short)12, Bpac_DataType.Bpac_Type_RVar, 1f, true, false));
                    bpac.SaveBpacFile(path);

                    uint err = 0;
                    var file = EXOintp1.Create.OpenReadEXOLDataFile(path, 2147483648, ref err, "", null) as EXOintp1.BPac;
                    Assert.NotNull(file);
                    Assert.Equal(5, file.Body.Count);
                    Assert.Equal(new[] { "Name", "Ln", "Cell", "Type", "Value", "Length" }, file.Ruler.Select(c => c.Name));
                    // After the row marker, each row holds the ruler's six columns in order.
                    Assert.Equal(new[] { "row\tAlarm\t10\t2\tLV\tTrue\t0", "row\tRecords(0).Count\t20\t1\tIB\t-3\t0", "row\tTemp\t10\t4\tRV\t21.5\t0",
                        "row\tTotal\t10\t8\tHV\t70000\t0", "row\tTitle\t127\t3\t$V\tBoiler room\t20" },
                        File.ReadAllLines(path).Where(l => l.StartsWith("row")));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
