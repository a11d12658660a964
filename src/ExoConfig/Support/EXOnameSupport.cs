/*
 * Resolves controller variable names through the native EXOname library into addresses and types,
 * then reads or writes those variables through EXOcom, reporting outcomes as a CommStatus with a
 * message. GetVariableItem produces a VariableItem, and ReadControllerVariable or
 * WriteControllerVariable take that item and dispatch on its DataType and, for some types, its
 * DataClass to the matching EXOcom call. A shared EXOname client handle can be registered once
 * with RegisterEXOnameClient and released with UnregisterEXOnameClient. While that handle is zero,
 * each lookup registers a temporary client and unregisters it in a finally block. Native failure
 * flags become text through GetEXOnameErrorString for lookups and GetEXOlineErrorMsg for
 * controller traffic.
 */
using System;
using System.Runtime.InteropServices;
using EXO;
using static EXO.EXOcom;
using System.Globalization;

namespace ExoConfig.Support
{
    public static class EXOnameSupport
    {
        /// <summary>
        /// Result of one name lookup. Both the read and the write method check Status and refuse to
        /// contact the controller unless it is OK.
        /// </summary>
        public class VariableItem
        {
            public byte PLA;
            public byte ELA;
            public uint LN;
            public uint Addr;
            public DataType DataType;
            public DataClass DataClass;
            /// <summary>
            /// Stays at its default Unknown until GetVariableItem sets it to OK or
            /// ApplicationError.
            /// </summary>
            public CommStatus Status;
            /// <summary>
            /// Empty unless the lookup failed, in which case it holds the text from
            /// GetEXOnameErrorString.
            /// </summary>
            public String StatusMsg = String.Empty;
        }
        /// <summary>
        /// Holds the outcome of one read. Only the value field that matches the variable's DataType
        /// is filled, and ValueAsString carries that value as text for every handled type.
        /// </summary>
        public class ReadVariableItem
        {
            public VariableItem VariableItem;
            /// <summary>
            /// The string fields start empty rather than null, so callers can display them before
            /// any read succeeds.
            /// </summary>
            public String SValue = "";
            public String ValueAsString = "";
            public short IValue;
            public short XValue;
            public Single RValue;
            public int HValue;
            public Boolean LValue;
            public CommStatus ReadStatus;
            public String ReadStatusMsg = String.Empty;
        };

        /// <summary>
        /// Outcome of one write. WriteStatus and WriteStatusMsg carry lookup errors copied from the
        /// VariableItem, parse errors for the new value, or errors from the controller.
        /// </summary>
        public class WriteVariableItem
        {
            public VariableItem VariableItem;
            public String NewValueAsString = "";
            public CommStatus WriteStatus;
            public String WriteStatusMsg = String.Empty;
        };

        /// <summary>
        /// Used as the out type of the native lookup, so each member's ordinal has to equal the
        /// number the library writes; ToEXOcomDataClass then translates it.
        /// </summary>
        public enum EXODataClass
        {
            EXOcUnknown,
            EXOcVPac,
            EXOcQPac,
            EXOcBPac,
            EXOcText,
            EXOcLocal,
            EXOcCodeFile
        }

        /// <summary>
        /// Classification produced by GetEXOlineErrorMsg. The read and write methods turn
        /// ControllerError and ComError into the CommStatus members of the same name.
        /// </summary>
        public enum CommErrorType
        {
            Unknown,
            ControllerError,
            ComError,
            ApplicationError
        }

		/// <summary>
		/// Shared status for lookups, reads and writes. The methods here name only ControllerError,
		/// ComError, ApplicationError and OK, and Unknown is the default.
		/// </summary>
		public enum CommStatus
		{
			Unknown = 0,
			ControllerError = 1,
			ComError = 2,
			ApplicationError = 3,
			SkipVariable = 4,
			OK = 8,
			Current = 10,
			FormatError = 12,
			ShowEqualValues = 14,
		}

        /// <summary>
        /// Indexed by the EXODataClass value, so entries must stay in that enum's order. EXOcQPac
        /// maps to EXOcVPac, EXOcLocal maps to EXOcQPac, and EXOcCodeFile, which has no EXOcom
        /// class, maps to EXOcUnknown.
        /// </summary>
        public static EXOcom.DataClass[] ToEXOcomDataClass =
        {
            EXOcom.DataClass.EXOcUnknown,
            EXOcom.DataClass.EXOcVPac,
            EXOcom.DataClass.EXOcVPac,
            EXOcom.DataClass.EXOcBPac,
            EXOcom.DataClass.EXOcText,
            EXOcom.DataClass.EXOcQPac,
            EXOcom.DataClass.EXOcUnknown,
        };

        /// <summary>
        /// Zero means no shared client is registered. GetFileLn and GetVariableItem then register
        /// and release a temporary client on each call.
        /// </summary>
        private static UInt32 EXOnameClientHandle;
        private static String EXOnameClientDir = String.Empty;

		/// <summary>
		/// Single-bit OutFlags values from EXOname lookups. GetEXOnameErrorString matches them one
		/// at a time only.
		/// </summary>
		public const uint EXOname_MultipleModules = 0x00000001;
		public const uint EXOname_ModuleNotFound = 0x00000002;
		public const uint EXOname_DPacNotFound = 0x00000004;
		public const uint EXOname_TaskNotFound = 0x00000008;
		public const uint EXOname_TextNotFound = 0x00000010;
		public const uint EXOname_VariableNotFound = 0x00000020;

        /// <summary>
        /// Imported by export ordinal rather than by name, so each EntryPoint number in these
        /// imports must match the DLL's export table.
        /// </summary>
        [DllImport("EXOnam.dll", EntryPoint = "#145")]
        private static extern Int32 EXOnameObjNameToVarAddrWL(
            UInt32 hClient,
            [MarshalAs(UnmanagedType.LPWStr)] String ObjName,
            out Byte PLA,
            out Byte ELA,
            out UInt32 Ln,
            out UInt32 Addr,
            out EXOcom.DataType DataType,
            out EXODataClass DataClass,
            UInt32 InFlags,
            out UInt32 OutFlags);

        [DllImport("EXOnam.dll", EntryPoint = "#148")]
        private static extern Int32 EXOnameRegClientW(
                [MarshalAs(UnmanagedType.LPWStr)] String ProjectDir,
                out UInt32 hClient,
                UIntPtr MsgEntryPoint,
                out UIntPtr MsgNo,
                UInt32 ClientAttrs,
                UIntPtr InFlags,
                out UInt32 OutFlags,
                [MarshalAs(UnmanagedType.LPWStr)] String ObjName);

        [DllImport("EXOnam.dll", EntryPoint = "#126")]
        private static extern void EXOnameUnRegClient(ref UInt32 hClient);

        // Correct wrapper for int EXOnameSetDefModule(uInt32 hClient,char *ModuleName,uInt32 InFlags);
        [DllImport("EXOnam.dll", EntryPoint = "#122")]
        private static extern Int32 EXOnameSetDefModule(uint hClient,
                [MarshalAs(UnmanagedType.LPWStr)] String ModuleName,
                uint InFlags);

        // Correct wrapper for int EXOnameDPacNameToDPacProps(UInt32 hClient, UInt16 PLA, UInt16 ELA,char* DPacName, UInt16* Ln, UInt32* Rows, UInt32* BlkSz, UInt32* Cols, UInt32 InFlags, UInt32* OutFlags);
        [DllImport("EXOnam.dll", EntryPoint = "#143")]
        public static extern Int32 EXOnameDPacNameToDPacProps(
            uint hClient,
            UInt16 PLA,
            UInt16 ELA,
            [MarshalAs(UnmanagedType.LPWStr)] string DPacName,
            out UInt16 Ln,
            out UInt32 Rows,
            out UInt32 BlkSz,
            out UInt32 Cols,
            uint InFlags,
            out uint OutFlags
        );

        /// <summary>
        /// Calls the native lookup and converts its EXOname class code to EXOcom's DataClass
        /// through ToEXOcomDataClass, so callers deal with a single class enum. A class code
        /// outside the table's seven entries throws IndexOutOfRangeException after the native call
        /// has already returned.
        /// </summary>
        private static int EXOnameObjNameToVarAddr(uint hClient,
                [MarshalAs(UnmanagedType.LPWStr)] String ObjName,
                out Byte PLA,
                out Byte ELA,
                out UInt32 Ln,
                out UInt32 Addr,
                out DataType DataType,
                out DataClass DataClass,
                UInt32 InFlags,
                out UInt32 OutFlags)
        {
            EXODataClass eclass;
            var res = EXOnameObjNameToVarAddrWL(hClient, ObjName,
                out PLA, out ELA, out Ln, out Addr,
                out DataType, out eclass, InFlags, out OutFlags);
            // Example: a native EXOcLocal (ordinal 5) becomes EXOcom.DataClass.EXOcQPac, and
            // EXOcQPac (ordinal 2) becomes EXOcVPac.
            DataClass = EXOnameSupport.ToEXOcomDataClass[(int)eclass];
            return res;
        }

        /// <summary>
        /// Registers the shared client for dir and stores its handle. A null, empty or whitespace
        /// dir returns without touching the current handle.
        /// </summary>
        public static void RegisterEXOnameClient(String dir)
        {
            if (String.IsNullOrWhiteSpace(dir))
            {
                return;
            }
            var MsgEntryPoint = UIntPtr.Zero;
            var Msgno = UIntPtr.Zero;
            uint OutFlags = 0;
            uint Hnd;
            EXOnameRegClientW(dir, out Hnd, MsgEntryPoint, out Msgno, 0, UIntPtr.Zero, out OutFlags, null);
            EXOnameClientHandle = Hnd;
            EXOnameClientDir = dir;
        }

        /// <summary>
        /// Releases the shared client if one is registered, and always leaves the handle zero
        /// afterwards, so later lookups fall back to temporary clients.
        /// </summary>
        public static void UnregisterEXOnameClient()
        {
            if (EXOnameClientHandle != 0)
            {
                EXOnameUnRegClient(ref EXOnameClientHandle);
            }
            EXOnameClientHandle = 0;
        }

		/// <summary>
		/// Looks up LN of the named DPac for the given PLA and ELA, using either the shared client
		/// or a temporary one registered for Dir. Returns true when the native call reports success
		/// with a nonzero result. Returns false on failure or on any exception; if the exception
		/// happens before the call, LN is still the zero set below.
		/// </summary>
		public static Boolean GetFileLn(String Dir, String DPacName, Byte PLA, Byte ELA, out UInt16 LN)
		{
			// Captured before any work, so the finally block unregisters only a client that this
			// call registered itself.
			var bEXOnameOpen = (EXOnameClientHandle == 0);

			EXOlib.SyncThread();

			UInt32 hClient = 0U;
			LN = 0;
			int res = 0;
			var MsgEntryPoint = UIntPtr.Zero;
			var Msgno = UIntPtr.Zero;
			UInt32 OutFlags = 0U;
			try
			{
				if (bEXOnameOpen)
				{
					// The temporary client is registered for Dir, which can differ from the
					// directory the shared client was registered for.
					EXOnameRegClientW(Dir, out hClient, MsgEntryPoint, out Msgno, 0, UIntPtr.Zero, out OutFlags, null);
				}
				else
				{
					hClient = EXOnameClientHandle;
				}
				UInt32 Rows, BlkSz, Cols;
				// Rows, BlkSz and Cols are required out arguments of the native call but are
				// discarded; only LN reaches the caller.
				res = EXOnameDPacNameToDPacProps(hClient, PLA, ELA, DPacName, out LN, out Rows, out BlkSz, out Cols, 0x80000000, out OutFlags);
			}
			catch (Exception)
			{
				// An exception from the native layer is treated like a failed lookup, so the
				// method returns false instead of throwing.
				res = 0;
			}
			finally
			{
				if (bEXOnameOpen)
				{
					EXOnameUnRegClient(ref hClient);
				}
			}

			if (res != 0)
			{
				return true;
			}
			else {
				GetEXOnameErrorString(OutFlags);
				return false;
			}
		}

        /// <summary>
        /// Resolves variableName within controllerName to a VariableItem. A failed lookup is
        /// reported through Status ApplicationError and StatusMsg rather than through an exception.
        /// Exceptions thrown by the native calls still propagate, after any temporary client is
        /// released.
        /// </summary>
        public static VariableItem GetVariableItem(String projectDir, String controllerName, String variableName)
        {
		EXOlib.SyncThread();
            UInt32 hClient = 0;
            var bEXOnameOpen = (EXOnameClientHandle == 0);
            var varItem = new VariableItem();
            try
            {
                var MsgEntryPoint = UIntPtr.Zero;
                var Msgno = UIntPtr.Zero;
                Byte PLA;
                Byte ELA;
                UInt32 Ln;
                UInt32 address = 0;
                DataType type;
                DataClass class_type;
                UInt32 OutFlags = 0;
                // Adds the controller prefix unless the name already has it: controller C1 with
                // name X gives C1.X, and C1.X is left as is. The StartsWith check is
                // case-sensitive, so c1.X becomes C1.c1.X.
                if (!variableName.StartsWith(controllerName + "."))
                {
                    variableName = controllerName + "." + variableName;
                }
                if (bEXOnameOpen)
                {
                    EXOnameRegClientW(projectDir, out hClient, MsgEntryPoint, out Msgno, 0, UIntPtr.Zero, out OutFlags, null);
                }
                else
                {
                    hClient = EXOnameClientHandle;
                }
                int res = EXOnameObjNameToVarAddr(
                    hClient,
                    variableName,
                    out PLA,
                    out ELA,
                    out Ln,
                    out address,
                    out type,
                    out class_type,
                    0x80000000,
                    out OutFlags);
                // The out values are copied even when the lookup fails, so a failed item may still
                // carry address data; callers must rely on Status.
                varItem.PLA = PLA;
                varItem.ELA = ELA;
                varItem.LN = Ln;
                varItem.Addr = address;
                varItem.DataType = type;
                varItem.DataClass = class_type;
                // A zero result from EXOname means the lookup failed, and OutFlags then holds the
                // reason.
                if (res == 0) { 
                    // fejl ved EXOname opslag.
                    varItem.Status = CommStatus.ApplicationError;
                    varItem.StatusMsg = GetEXOnameErrorString(OutFlags);
                }
                else
                {
                    varItem.Status = CommStatus.OK;
                }
            }
            finally
            {
                // Only a client registered by this call is released; the shared handle stays
                // registered.
                if (bEXOnameOpen)
                {
                    EXOnameUnRegClient(ref hClient);
                }
            }
            return varItem;
        }

        /// <summary>
        /// Reads the current value of a resolved variable from the controller. The EXOcom read call
        /// is chosen by DataType and, for unsigned and huge integers, also by DataClass. An item
        /// whose lookup did not succeed is returned at once with its status and message copied.
        /// </summary>
        public static ReadVariableItem ReadControllerVariable(VariableItem variableItem)
        {
		EXOlib.SyncThread();
            var readItem = new ReadVariableItem();
            readItem.VariableItem = variableItem;
            if (variableItem.Status != CommStatus.OK)
            {
                readItem.ReadStatus = variableItem.Status;
                readItem.ReadStatusMsg = variableItem.StatusMsg;
                return readItem;
            }
            var bReadRes = false;
            UInt32 OutFlags = 0;
            // A DataType, or a DataClass within a type, that has no call here leaves bReadRes
            // false. That takes the error path below with OutFlags still zero.
            switch (variableItem.DataType)
            {
                case DataType.INTegerType:
                    // Integer reads use the same call whatever the DataClass is.
                    bReadRes = EXOcom.RIVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                        ref readItem.IValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
					readItem.ValueAsString = readItem.IValue.ToString();
					break;
                case DataType.UnsignedINTegerType:
                    // Unsigned values in the VPac, QPac and BPac classes each have their own read
                    // call. For any other class no call is made and XValue stays 0.
                    if (variableItem.DataClass == DataClass.EXOcVPac)
                    {
                        bReadRes = EXOcom.RXVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.XValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    } else 
                    if (variableItem.DataClass == DataClass.EXOcQPac)
                    {
                        bReadRes = EXOcom.RXLL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.XValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    } else
                    if (variableItem.DataClass == DataClass.EXOcBPac)
                    {
                        bReadRes = EXOcom.RXLB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.XValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    readItem.ValueAsString = readItem.XValue.ToString();
					break;
                case DataType.REALType:  
                    bReadRes = EXOcom.RRVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                        ref readItem.RValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);

                    // Non-finite values are shown as the tokens NaN!, NegInf! and PosInf!, which
                    // WriteControllerVariable accepts back.
                    if (float.IsNaN(readItem.RValue))
                    {
                        readItem.ValueAsString = "NaN!";
                    }
                    else if (float.IsNegativeInfinity(readItem.RValue))
                    {
                        readItem.ValueAsString = "NegInf!";
                    }
                    else if (float.IsPositiveInfinity(readItem.RValue))
                    {
                        readItem.ValueAsString = "PosInf!";
                    }
                    else
                    {
                        readItem.ValueAsString = readItem.RValue.ToString();
                        // Finite values are formatted with en-US, so the decimal separator is a
                        // point, for example 2.5 rather than 2,5 under a comma culture. This
                        // matches the comma-to-point replacement on the write path.
                        readItem.ValueAsString = readItem.RValue.ToString(new CultureInfo("en-US"));
                    }
                    break;
                case DataType.LOGICType:
                    bReadRes = EXOcom.RLVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                        ref readItem.LValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    // Logic values are rendered as 1 or 0, and the write path accepts both.
                    if (readItem.LValue)
                    {
                        readItem.ValueAsString = "1";
                    }
                    else
                        readItem.ValueAsString = "0";
                    break;
                // Huge values follow the same class dispatch as unsigned ones, using one read call
                // per class for VPac, QPac and BPac.
                case DataType.HUGEIntegerType:
                    if (variableItem.DataClass == DataClass.EXOcVPac)
                    {
                        bReadRes = EXOcom.RHLV(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.HValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (variableItem.DataClass == DataClass.EXOcQPac)
                    {
                        bReadRes = EXOcom.RHLL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.HValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (variableItem.DataClass == DataClass.EXOcBPac)
                    {
                        bReadRes = EXOcom.RHLB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            ref readItem.HValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    readItem.ValueAsString = readItem.HValue.ToString();
                    break;
                case DataType.STRingType:
                    // String reads pass the DataClass into one shared call instead of branching on
                    // the class.
                    bReadRes = EXOcom.RSLV(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr, variableItem.DataClass,
                        ref readItem.SValue,1, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    readItem.ValueAsString = readItem.SValue;
                    break;
                default:
                    break;
            }
            // On failure the message comes from OutFlags. If the flags name neither a controller
            // error nor a communication error, ReadStatus keeps its default Unknown.
            if (!bReadRes)
            {
                CommErrorType commErrorType;  // EXOline Com error = 2, EXOline Module error = 1
                readItem.ReadStatusMsg = GetEXOlineErrorMsg(OutFlags, out commErrorType);
                if (commErrorType == CommErrorType.ControllerError)
                {
                    readItem.ReadStatus = CommStatus.ControllerError;
                }
                else if (commErrorType == CommErrorType.ComError)
                {
                    readItem.ReadStatus = CommStatus.ComError;
                }
            }
            else
            {
                readItem.ReadStatus = CommStatus.OK;
                readItem.ReadStatusMsg = "";
            }
            return readItem;
        }

        /// <summary>
        /// Parses newValue for the variable's DataType and writes it with the EXOcom call chosen by
        /// DataType and DataClass. Text that cannot be parsed yields ApplicationError with a
        /// message and no controller call. A lookup failure is copied from the item, as in
        /// ReadControllerVariable.
        /// </summary>
        public static WriteVariableItem WriteControllerVariable(VariableItem variableItem, String newValue)
        {
            EXOlib.SyncThread();
            var writeItem = new WriteVariableItem();
            writeItem.VariableItem = variableItem;
            if (variableItem.Status != CommStatus.OK)
            {
                writeItem.WriteStatus = variableItem.Status;
                writeItem.WriteStatusMsg = variableItem.StatusMsg;
                return writeItem;
            }
            var bWriteRes = false;
            short ShortVal = 0;
            Single SingleVal = 0;
            int intVal;
            Boolean LogicVal = false;
            UInt32 OutFlags = 0;
            switch (variableItem.DataType)
            {
                case DataType.INTegerType:
                    // Integer text must fit Int16, which is -32768 to 32767, so 40000 or 1.5 fail
                    // parsing.
                    if (Int16.TryParse(newValue, out ShortVal))
                    {
                        if (variableItem.DataClass == DataClass.EXOcVPac)
                        {
                            bWriteRes = EXOcom.SIVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcQPac)
                        {
                            bWriteRes = EXOcom.SILL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcBPac)
                        {
                            bWriteRes = EXOcom.SILB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                    }
                    else
                    {
                        writeItem.WriteStatus = CommStatus.ApplicationError;
                        writeItem.WriteStatusMsg = "New value is not a valid Integer value!";
                    }
                    break;
                case DataType.UnsignedINTegerType:
                    // Unsigned text is parsed as Int16 as well, so the accepted range is -32768 to
                    // 32767. For example, 40000 is rejected with the Index message.
                    if (Int16.TryParse(newValue, out ShortVal))
                    {
                        if (variableItem.DataClass == DataClass.EXOcVPac)
                        {
                            bWriteRes = EXOcom.SXVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcQPac)
                        {
                            bWriteRes = EXOcom.SXLL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcBPac)
                        {
                            bWriteRes = EXOcom.SXLB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                ShortVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                    }
                    else
                    {
                        writeItem.WriteStatus = CommStatus.ApplicationError;
                        writeItem.WriteStatusMsg = "New value is not a valid Index value!";
                    }
                    break;
                case DataType.REALType:
                    // Commas become points before parsing with en-US, so 3,5 and 3.5 both give
                    // 3.5. Text with a thousands separator, such as 1,234.5, becomes 1.234.5 and
                    // fails to parse.
                    newValue = newValue.Replace(",", ".");
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                    var styles = System.Globalization.NumberStyles.Any;
                    // The tokens NaN!, NegInf! and PosInf! are matched in any letter case. Each
                    // writes a fixed bit pattern instead of parsed text, mirroring the strings
                    // ReadControllerVariable produces.
                    if (newValue.ToUpper() == "NAN!")
                    {
                        SingleVal = BitConverter.ToSingle(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, 0);
                        bWriteRes = EXOcom.SRVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            SingleVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (newValue.ToUpper() == "NEGINF!")
                    {
                        SingleVal = BitConverter.ToSingle(new byte[] { 0x00, 0x00, 0x80, 0xFF }, 0);
                        bWriteRes = EXOcom.SRVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            SingleVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (newValue.ToUpper() == "POSINF!")
                    {
                        SingleVal = BitConverter.ToSingle(new byte[] { 0x00, 0x00, 0x80, 0x7F }, 0);
                        bWriteRes = EXOcom.SRVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            SingleVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (Single.TryParse(newValue, styles, culture, out SingleVal))
                    {
                        bWriteRes = EXOcom.SRVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            SingleVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else
                    {
                        writeItem.WriteStatus = CommStatus.ApplicationError;
                        writeItem.WriteStatusMsg = "New value is not a valid Real value!";
                    }
                    break;
                case DataType.LOGICType:
                    // Accepted logic text is 0, FALSE, NO or OFF for false and 1, TRUE, YES or ON
                    // for true, with letters in any case. Anything else, including an empty
                    // string, is an ApplicationError.
                    if (newValue == "0" || newValue.ToUpper() == "FALSE" || newValue.ToUpper() == "NO" || newValue.ToUpper() == "OFF")
                    {
                        LogicVal = false;
                        bWriteRes = EXOcom.SLVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            LogicVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (newValue == "1" || newValue.ToUpper() == "TRUE" || newValue.ToUpper() == "YES" || newValue.ToUpper() == "ON")
                    {
                        LogicVal = true;
                        bWriteRes = EXOcom.SLVP(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                            LogicVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else
                    {
                        writeItem.WriteStatus = CommStatus.ApplicationError;
                        writeItem.WriteStatusMsg = "New value is not a valid Logic value!";
                    }
                    break;
                case DataType.HUGEIntegerType:
                    // Huge values are parsed as Int32, so the accepted range is -2147483648 to
                    // 2147483647.
                    if (Int32.TryParse(newValue, out intVal))
                    {
                        if (variableItem.DataClass == DataClass.EXOcVPac)
                        {
                            bWriteRes = EXOcom.SHLV(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                intVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcQPac)
                        {
                            bWriteRes = EXOcom.SHLL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                intVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                        else if (variableItem.DataClass == DataClass.EXOcBPac)
                        {
                            bWriteRes = EXOcom.SHLB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                intVal, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                        }
                    }
                    else
                    {
                        writeItem.WriteStatus = CommStatus.ApplicationError;
                        writeItem.WriteStatusMsg = "New value is not a valid Huge value!";
                    }
                    break;
                case DataType.STRingType:
                    // String values need no parsing. VPac, QPac and BPac each use their own call,
                    // and Text uses the overload that takes the DataClass.
                    if (variableItem.DataClass == DataClass.EXOcVPac)
                    {
                        bWriteRes = EXOcom.SSLV(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                    newValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (variableItem.DataClass == DataClass.EXOcQPac)
                    {
                        bWriteRes = EXOcom.SSLL(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                newValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (variableItem.DataClass == DataClass.EXOcBPac)
                    {
                        bWriteRes = EXOcom.SSLB(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr,
                                newValue, 0x80000000, ref OutFlags, "", UIntPtr.Zero);
                    }
                    else if (variableItem.DataClass == DataClass.EXOcText)
                    {
						bWriteRes = EXOcom.SSLV(variableItem.PLA, variableItem.ELA, (byte)variableItem.LN, (int)variableItem.Addr, variableItem.DataClass,
							newValue, 1,  0x80000000, ref OutFlags, "", UIntPtr.Zero);
					}
                    break;
                default:
                    break;
            }
            // A parse error has already set ApplicationError without any controller call.
            // Returning here keeps the message from being overwritten by decoding OutFlags, which
            // are still zero.
            if (!bWriteRes)
            {
                if (writeItem.WriteStatus == CommStatus.ApplicationError)
                {
                    return writeItem;
                }
                CommErrorType commErrorType;  // EXOline Com error = 2, EXOline Module error = 1
                writeItem.WriteStatusMsg = GetEXOlineErrorMsg(OutFlags, out commErrorType);
                if (commErrorType == CommErrorType.ControllerError)
                {
                    writeItem.WriteStatus = CommStatus.ControllerError;
                }
                else if (commErrorType == CommErrorType.ComError)
                {
                    writeItem.WriteStatus = CommStatus.ComError;
                }
            }
            else
            {
                writeItem.WriteStatus = CommStatus.OK;
                writeItem.WriteStatusMsg = "";
            }
            return writeItem;
        }

		/// <summary>
		/// Splits EXOline OutFlags into a module error and a communication error. commErrorType
		/// becomes ControllerError when a module error is present, else ComError when a
		/// communication error is present, else stays Unknown. The returned text comes from
		/// GetErrText with both codes.
		/// </summary>
		public static String GetEXOlineErrorMsg(UInt32 outflags, out CommErrorType commErrorType)
        {
            String sRCStat = "";
            commErrorType = CommErrorType.Unknown;
            // ModErr is bits 8 to 15 of the flags. ComErr takes bits 0 to 7 as its low byte and
            // bits 16 to 23 as its high byte. Example: 0x00120305 gives ModErr 0x03 and ComErr
            // 0x1205.
            ushort ModErr = (ushort)((outflags & 0xFF00) >> 8);
            ushort ComErr = (ushort)((outflags & 0xFF) | ((outflags >> 8) & 0xFF00));
            if (ComErr != 0)
            {
                sRCStat = EXOcom.GetComErrText(ComErr);
                commErrorType = CommErrorType.ComError;
            }
            // Checked after the communication error, so a module error decides commErrorType when
            // both are set.
            if (ModErr != 0)
            {
                sRCStat = EXOcom.GetModErrText(ModErr);
                commErrorType = CommErrorType.ControllerError;
            }
            sRCStat = EXOcom.GetErrText(ComErr, ModErr);
            return sRCStat;
        }

		/// <summary>
		/// Maps an EXOname OutFlags value to text, naming only a value equal to one single flag.
		/// Zero, or a combination such as 0x03 (multiple modules plus module not found), returns
		/// the generic EXOname error! text.
		/// </summary>
		public static String GetEXOnameErrorString(UInt32 outflags)
		{
			String resultat = "EXOname error!";
			switch (outflags)
			{
				case EXOname_MultipleModules:
					resultat = "Multiple controllers with the EXOline adress.";
					break;
				case EXOname_ModuleNotFound:
					resultat = "The controller does not exist.";
					break;
				case EXOname_DPacNotFound:
					resultat = "The DPac does not exist.";
					break;
				case EXOname_TaskNotFound:
					resultat = "The Task does not exist.";
					break;
				case EXOname_TextNotFound:
					resultat = "The Text does not exist.";
					break;
				case EXOname_VariableNotFound:
					resultat = "The variable does not exist.";
					break;
				default:
					break;
			}
			return resultat;
		}

    }
}
