// Stand-in for the EXO libraries' EXOcom (reads, sets and attributes over EXOline). The calls go to
// the simulated controller described at the top of Controller.cs: a read takes the value at that
// address and converts it to the type asked for, a set writes it back into memory.txt. OutFlags is
// set on every call, 0 on success; on failure the call returns false, leaves the value as it was
// and OutFlags holds a com error in its low byte or a controller error in bits 8-15.
using System;

namespace EXO
{
    /// <summary>
    /// Each read or set forwards to Controller.Read or Controller.Set under an "&lt;ln&gt;
    /// &lt;cell&gt;" key, so the methods differ only in the converter they pass. The converters are
    /// ToBool, ToShort, ToInt, ToFloat or the text itself. The Class overloads prefix LabelTable
    /// keys with "label", and GetFileAttrH turns a file number into a name through the sorted list
    /// in Controller.Files. The error-text methods turn the low byte and high byte of OutFlags back
    /// into messages; GetErrText joins both texts with a space when both are set.
    /// </summary>
    public static class EXOcom
    {
        public enum DataType
        {
            INTegerType,
            UnsignedINTegerType,
            REALType,
            LOGICType,
            HUGEIntegerType,
            STRingType
        }

        public enum DataClass
        {
            EXOcUnknown,
            EXOcVPac,
            EXOcQPac,
            EXOcBPac,
            EXOcText,
            LabelTable
        }

        public static bool RLVP(byte PLA, byte ELA, byte Ln, int Cell, ref bool Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToBool);

        public static bool RXLB(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RXLV(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RILV(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RILB(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RRVP(byte PLA, byte ELA, byte Ln, int Cell, ref float Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToFloat);

        public static bool RRLB(byte PLA, byte ELA, byte Ln, int Cell, ref float Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToFloat);

        public static bool RHLV(byte PLA, byte ELA, byte Ln, int Cell, ref int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToInt);

        public static bool RHLB(byte PLA, byte ELA, byte Ln, int Cell, ref int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToInt);

        public static bool RIVP(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RXVP(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RXLL(byte PLA, byte ELA, byte Ln, int Cell, ref short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToShort);

        public static bool RHLL(byte PLA, byte ELA, byte Ln, int Cell, ref int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, Controller.ToInt);

        public static bool SLVP(byte PLA, byte ELA, byte Ln, int Cell, bool Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SXLB(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SXLV(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SILV(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SILB(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SRVP(byte PLA, byte ELA, byte Ln, int Cell, float Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SRLB(byte PLA, byte ELA, byte Ln, int Cell, float Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SHLV(byte PLA, byte ELA, byte Ln, int Cell, int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SHLB(byte PLA, byte ELA, byte Ln, int Cell, int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SIVP(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SILL(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SXVP(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SXLL(byte PLA, byte ELA, byte Ln, int Cell, short Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SHLL(byte PLA, byte ELA, byte Ln, int Cell, int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SSLV(byte PLA, byte ELA, byte Ln, int Cell, string Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SSLL(byte PLA, byte ELA, byte Ln, int Cell, string Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        public static bool SSLB(byte PLA, byte ELA, byte Ln, int Cell, string Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Controller.Address(Ln, Cell), Controller.Text(Value), ref OutFlags);

        /// <summary>Label-table strings are kept apart from the DPac cells.</summary>
        private static string Address(byte Ln, int Cell, DataClass Class)
        {
            return Class == DataClass.LabelTable ? "label " + Controller.Address(Ln, Cell) : Controller.Address(Ln, Cell);
        }

        public static bool RSLV(byte PLA, byte ELA, byte Ln, int Cell, DataClass Class, ref string Value, int Format, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Address(Ln, Cell, Class), ref Value, ref OutFlags, text => text);

        public static bool RSLV(byte PLA, byte ELA, byte Ln, int Cell, ref string Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, Controller.Address(Ln, Cell), ref Value, ref OutFlags, text => text);

        public static bool SSLV(byte PLA, byte ELA, byte Ln, int Cell, DataClass Class, string Value, int Format, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Set(PLA, ELA, Address(Ln, Cell, Class), Value, ref OutFlags);

        public static bool GetPartAttrS(byte PLA, byte ELA, byte Partition, int Attr, ref string Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, "part " + Partition + " " + Attr, ref Value, ref OutFlags, text => text);

        public static bool GetPartAttrH(byte PLA, byte ELA, byte Partition, int Attr, ref int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
            => Controller.Read(PLA, ELA, "part " + Partition + " " + Attr, ref Value, ref OutFlags, Controller.ToInt);

        /// <summary>FileNumber is the file's place in the controller's file list (see FileLoader).</summary>
        public static bool GetFileAttrH(byte PLA, byte ELA, byte Partition, int FileNumber, int Attr, ref int Value, uint InFlags, ref uint OutFlags, string Password, UIntPtr Port)
        {
            var files = Controller.Files(PLA, ELA);
            if (files != null && (FileNumber < 0 || FileNumber >= files.Count))
            {
                OutFlags = Controller.ModError(Controller.NoAddress);
                return false;
            }
            string name = files != null ? files[FileNumber] : "";
            return Controller.Read(PLA, ELA, "file " + name + " " + Attr, ref Value, ref OutFlags, Controller.ToInt);
        }

        public static string GetComErrText(ushort ComErr)
        {
            return ComErr == Controller.NoAnswer ? "No answer from the controller." : "EXOline communication error " + ComErr + ".";
        }

        public static string GetModErrText(ushort ModErr)
        {
            switch (ModErr)
            {
                case Controller.NoAddress:
                    return "The address does not exist in the controller.";
                case Controller.WrongType:
                    return "The value in the controller does not have the type asked for.";
                default:
                    return "Controller error " + ModErr + ".";
            }
        }

        public static string GetErrText(ushort ComErr, ushort ModErr)
        {
            if (ComErr != 0 && ModErr != 0) return GetComErrText(ComErr) + " " + GetModErrText(ModErr);
            return ComErr != 0 ? GetComErrText(ComErr) : ModErr != 0 ? GetModErrText(ModErr) : "";
        }
    }

    /// <summary>Stand-in for EXOlib: this machine has no pending EXOline requests to wait for.</summary>
    public static class EXOlib
    {
        public static void SyncThread()
        {
        }
    }
}
