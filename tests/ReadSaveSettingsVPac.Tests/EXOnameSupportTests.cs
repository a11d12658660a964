/*
 * Checks named-variable access against a simulated controller. Each test builds a temporary
 * project whose EXOnam.txt name table maps controller and variable names to numbers, and seeds the
 * controller's memory lines. It then looks up an item with GetVariableItem and reads or writes it.
 * The statuses and messages of the lookup, the read and the write are checked separately, and
 * writes are confirmed by reading the memory file back. The last two tests cover GetFileLn and the
 * shared name client, which serves lookups while registered.
 */
using System;
using ExoConfig.Support;
using Xunit;
using static ExoConfig.Support.EXOnameSupport;

namespace ReadSaveSettingsVPac.Tests
{
    /// <summary>Named variables looked up in a project's name table and read or written in the controller.</summary>
    public class EXOnameSupportTests
    {
        private static TempProject Project(params string[] memory)
        {
            var project = new TempProject(memory);
            // C1 sits at 1 2, the simulated controller's folder, while C9 at 9 9 has no folder.
            // C1.Missing at 10 40 gets no memory line, and C1.Code ends in C instead of V, which
            // leaves its DataClass unknown.
            project.Write("EXOnam.txt", "module C1 1 2", "module C9 9 9", "dpac C1 Settings.dpe 10",
                "variable C1.Temp 10 4 R V", "variable C1.Mode 10 8 I V", "variable C1.Missing 10 40 I V", "variable C9.Temp 10 4 R V",
                "variable C1.Code 10 12 I C");
            return project;
        }

        [Fact]
        public void ANamedVariableIsReadFromTheController()
        {
            using (var project = Project("10 4 19.5"))
            {
                var item = GetVariableItem(project.Root, "C1", "Temp");
                var read = ReadControllerVariable(item);

                Assert.Equal(CommStatus.OK, item.Status);
                Assert.Equal(CommStatus.OK, read.ReadStatus);
                Assert.Equal(19.5f, read.RValue);
                Assert.Equal("19.5", read.ValueAsString);

                // A name the table lacks fails at lookup, and reading that failed item gives the
                // same ApplicationError without reaching the controller.
                var unknown = GetVariableItem(project.Root, "C1", "C1.Nope");
                Assert.Equal(CommStatus.ApplicationError, unknown.Status);
                Assert.Equal("The variable does not exist.", unknown.StatusMsg);
                Assert.Equal(CommStatus.ApplicationError, ReadControllerVariable(unknown).ReadStatus);

                var codeFile = GetVariableItem(project.Root, "C1", "Code");
                Assert.Equal(CommStatus.OK, codeFile.Status);
                Assert.Equal(EXO.EXOcom.DataClass.EXOcUnknown, codeFile.DataClass);
            }
        }

        [Fact]
        public void ANamedVariableIsWrittenToTheController()
        {
            using (var project = Project("10 4 0", "10 8 3"))
            {
                var write = WriteControllerVariable(GetVariableItem(project.Root, "C1", "Temp"), "21,5");
                var wrongText = WriteControllerVariable(GetVariableItem(project.Root, "C1", "Mode"), "x");

                Assert.Equal(CommStatus.OK, write.WriteStatus);
                Assert.Equal(CommStatus.ApplicationError, wrongText.WriteStatus);
                Assert.Equal("New value is not a valid Integer value!", wrongText.WriteStatusMsg);
                Assert.Equal(new[] { "10 4 21.5", "10 8 3" }, project.Memory);
            }
        }

        [Fact]
        public void FailedCallsTellAComErrorFromAControllerError()
        {
            using (var project = Project("10 4 0"))
            {
                // C9 has no controller folder, so no answer comes (ComError). C1.Missing has a
                // controller but no memory line at its address (ControllerError).
                var noController = ReadControllerVariable(GetVariableItem(project.Root, "C9", "Temp"));
                var noAddress = WriteControllerVariable(GetVariableItem(project.Root, "C1", "Missing"), "7");

                Assert.Equal(CommStatus.ComError, noController.ReadStatus);
                Assert.Equal("No answer from the controller.", noController.ReadStatusMsg);
                Assert.Equal(CommStatus.ControllerError, noAddress.WriteStatus);
                Assert.Equal("The address does not exist in the controller.", noAddress.WriteStatusMsg);
            }
        }

        [Fact]
        public void ASharedClientServesLookupsWithoutAFolder()
        {
            using (var project = Project())
            {
                // While the client is registered, an empty folder means this project. The finally
                // unregisters it even if an assert fails, because the client is shared by the
                // whole process.
                RegisterEXOnameClient(project.Root);
                try
                {
                    Assert.Equal(CommStatus.OK, GetVariableItem("", "C1", "Mode").Status);
                    ushort ln;
                    Assert.True(GetFileLn("", "settings.dpe", 1, 2, out ln));
                    Assert.Equal(10, ln);
                }
                finally
                {
                    UnregisterEXOnameClient();
                }

                var afterwards = GetVariableItem("", "C1", "Mode");
                Assert.Equal(CommStatus.ApplicationError, afterwards.Status);
                Assert.Equal("The controller does not exist.", afterwards.StatusMsg);
            }
        }

        /// <summary>The folder fallback of the save and load jobs (Common.GetLnFile).</summary>
        [Fact]
        public void GetFileLnGivesTheLnOfADPacInTheNameTable()
        {
            using (var project = Project())
            {
                ushort ln;

                // The file name matches regardless of case, and the two numbers must match C1's
                // module line, giving the 10 of the dpac line. A different file name or 3 4 gives
                // false.
                Assert.True(GetFileLn(project.Root, "SETTINGS.DPE", 1, 2, out ln));
                Assert.Equal(10, ln);
                Assert.False(GetFileLn(project.Root, "other.dpe", 1, 2, out ln));
                Assert.False(GetFileLn(project.Root, "settings.dpe", 3, 4, out ln));
            }
        }
    }
}
