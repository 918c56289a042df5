/*
 * Declares the native driver's entry points that Linkage calls through P/Invoke. Each call except
 * RFID_Startup takes the RfidHandle that RFID_Startup hands back through its out parameter, so
 * Startup comes first and the handle then travels by value to every later call. Each returns a
 * Result, the native int read as that enum. Arguments come in three kinds: plain values and ref
 * out-values, formatted classes that the marshaller copies, and IntPtr buffers whose layout the
 * caller builds itself.
 */
using System;
using System.Runtime.InteropServices;
using RalveTor.Structures;
using RalveTor.Constants;

namespace RalveTor
{
	/// <summary>
	/// Called by the driver once for each tag that an operation reaches, with that tag's words: its
	/// PC and EPC for an inventory or a search, the words read for a read.
	/// </summary>
	public delegate void CallbackDelegate(uint count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ushort[] pData);

	/// <summary>
	/// The driver's handle for one reader connection, filled in by RFID_Startup.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct RfidHandle
	{
		/// <summary>
		/// The struct's single sequential field gives it the layout of a bare uint, so passing it
		/// by value passes just that number.
		/// </summary>
		public uint handle;
	}

	/// <summary>
	/// The entry points of the reader's native driver, librfid, each in the form Linkage calls it.
	/// </summary>
	internal static class Native
	{
		/// <summary>
		/// The bare name lets the runtime probe the platform's usual file names, such as librfid.so
		/// or rfid.dll; changing it changes the library every import below loads.
		/// </summary>
		private const string DRIVER = "rfid";

		#region library functions
		/// <summary>
		/// out fills the handle only on return, and [In, Out] copies the version fields the driver
		/// writes back into the caller's LibraryVersion; ip is a 64-bit number, not the address
		/// text.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_Startup(out RfidHandle handle, [In, Out] LibraryVersion pVersion, LibraryMode mode, ulong ip, uint port, uint timeout);

		[DllImport(DRIVER)]
		public static extern Result RFID_Shutdown(RfidHandle handle);
		#endregion

		#region radio functions
		/// <summary>
		/// pBuffer points at raw memory for a list of variable length, which the marshaller cannot
		/// lay out, so the caller builds and reads that memory itself.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_RetrieveAttachedRadiosList(RfidHandle handle, IntPtr pBuffer, uint flags);

		/// <summary>
		/// The cookie selects one listed radio; the tests expect RADIO_NOT_PRESENT for a cookie
		/// that is not in the list.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_RadioOpen(RfidHandle handle, uint cookie, MacMode mode);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioClose(RfidHandle handle);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacWriteRegister(RfidHandle handle, ushort param, uint val);

		/// <summary>
		/// ref lets the driver write the register value into the caller's variable; the Get forms
		/// below use ref the same way.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_MacReadRegister(RfidHandle handle, ushort param, ref uint val);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioSetOperationMode(RfidHandle handle, RadioOperationMode mode);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetOperationMode(RfidHandle handle, ref RadioOperationMode mode);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioSetPowerState(RfidHandle handle, RadioPowerState state);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetPowerState(RfidHandle handle, ref RadioPowerState state);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioSetCurrentLinkProfile(RfidHandle handle, uint profile);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetCurrentLinkProfile(RfidHandle handle, ref uint profile);

		/// <summary>
		/// The profile is exchanged through raw memory because RadioLinkProfile holds a
		/// ProfileConfig reference. Its length counts 48 header bytes plus the Gen2 config, four
		/// int-sized enums of 16 bytes, for 64 bytes in all.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetLinkProfile(RfidHandle handle, uint profile, IntPtr pBuffer);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioWriteLinkProfileRegister(RfidHandle handle, uint profile, ushort address, ushort value);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioReadLinkProfileRegister(RfidHandle handle, uint profile, ushort address, ref ushort value);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioTurnCarrierWaveOn(RfidHandle handle);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioTurnCarrierWaveOff(RfidHandle handle);

		/// <summary>
		/// [In, Out] copies the state the driver writes back into the caller's AntennaPortStatus.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_AntennaPortGetStatus(RfidHandle handle, uint port, [In, Out] AntennaPortStatus status);

		[DllImport(DRIVER)]
		public static extern Result RFID_AntennaPortSetState(RfidHandle handle, uint port, AntennaPortState state);

		/// <summary>
		/// [In] only: the configuration goes to the driver and nothing is copied back, unlike the
		/// Get form below.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_AntennaPortSetConfiguration(RfidHandle handle, uint port, [In] AntennaPortConfig config);

		[DllImport(DRIVER)]
		public static extern Result RFID_AntennaPortGetConfiguration(RfidHandle handle, uint port, [In, Out] AntennaPortConfig config);

		/// <summary>
		/// Criteria hold an array of SelectCriterion references, which the marshaller cannot
		/// flatten, so they go as a pointer. Each SelectMask takes 44 bytes: 4 for bank, 4 for
		/// offset, 4 for count and 32 for the mask.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CSetSelectCriteria(RfidHandle handle, IntPtr pCriteria, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CGetSelectCriteria(RfidHandle handle, IntPtr pCriteria);

		/// <summary>
		/// Each SingulationMask is packed to 70 bytes, two uints plus 62 mask bytes; without Pack =
		/// 1 its size would round up to 72.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CSetPostMatchCriteria(RfidHandle handle, IntPtr pCriteria, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CGetPostMatchCriteria(RfidHandle handle, IntPtr pCriteria);

		/// <summary>
		/// TagGroup is plain enums, so it is copied in as is; the Get form below copies the
		/// driver's values back.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CSetQueryTagGroup(RfidHandle handle, [In] TagGroup group);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CGetQueryTagGroup(RfidHandle handle, [In, Out] TagGroup group);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CSetCurrentSingulationAlgorithm(RfidHandle handle, SingulationAlgorithm algorithm);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CGetCurrentSingulationAlgorithm(RfidHandle handle, ref SingulationAlgorithm algorithm);

		/// <summary>
		/// pParms holds FixedQParms or DynamicQParms. Their length, taken from Marshal.SizeOf of
		/// the runtime type, is 16 bytes for FixedQParms (four uints) and 24 for DynamicQParms
		/// (six).
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CSetSingulationAlgorithmParameters(RfidHandle handle, SingulationAlgorithm algorithm, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CGetSingulationAlgorithmParameters(RfidHandle handle, SingulationAlgorithm algorithm, IntPtr pParms);

		/// <summary>
		/// The parms carry a CallbackDelegate that is marshaled as a function pointer, and the
		/// delegate must stay referenced for as long as the driver may call it. On a 64-bit process
		/// InventoryParms measures 16 bytes: 4 for length, 4 of padding and 8 for the pointer.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagInventory(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagRead(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWrite(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagBlockWrite(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagBlockErase(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagPermaLock(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagKill(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagLock(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadProtect(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagResetReadProtect(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagEASConfig(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagEASAlarm(RfidHandle handle, IntPtr pParms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioCancelOperation(RfidHandle handle, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioAbortOperation(RfidHandle handle, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioSetResponseDataMode(RfidHandle handle, ResponseType responseType, ResponseMode responseMode);

		/// <summary>
		/// The response mode comes back through ref for the response type given.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetResponseDataMode(RfidHandle handle, ResponseType responseType, ref ResponseMode responseMode);

		/// <summary>
		/// pBlocks points at countBlocks NonVolatileMemoryBlock records, and each record's pData
		/// points further at its own bytes, so all of that memory must stay valid for the call.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_MacUpdateNonvolatileMemory(RfidHandle handle, uint countBlocks, IntPtr pBlocks, FwUpdateFlags flags);

		/// <summary>
		/// [In, Out] copies the MAC version fields the driver fills back into the caller's object.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_MacGetVersion(RfidHandle handle, [In, Out] MacVersion pVersion);

		/// <summary>
		/// The caller must pin or allocate at least count uints at pData before the call, and these
		/// two declarations need unsafe code enabled in the project.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern unsafe Result RFID_MacReadOemData(RfidHandle handle, uint address, uint count, uint* pData);

		[DllImport(DRIVER)]
		public static extern unsafe Result RFID_MacWriteOemData(RfidHandle handle, uint address, uint count, uint* pData);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacReset(RfidHandle handle, MacResetType resetType);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacClearError(RfidHandle handle);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacBypassWriteRegister(RfidHandle handle, ushort address, ushort value);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacBypassReadRegister(RfidHandle handle, ushort address, ref ushort value);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacSetRegion(RfidHandle handle, MacRegion region, IntPtr regionConfig);

		[DllImport(DRIVER)]
		public static extern Result RFID_MacGetRegion(RfidHandle handle, ref MacRegion region, IntPtr regionConfig);
		#endregion

		#region Gpio
		[DllImport(DRIVER)]
		public static extern Result RFID_RadioSetGpioPinsConfiguration(RfidHandle handle, uint mask, uint configuration);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioGetGpioPinsConfiguration(RfidHandle handle, ref uint configuration);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioReadGpioPins(RfidHandle handle, uint mask, ref uint value);

		[DllImport(DRIVER)]
		public static extern Result RFID_RadioWriteGpioPins(RfidHandle handle, uint mask, uint value);
		#endregion

		/// <summary>
		/// No length goes with the array, so it must hold as many bytes as the driver writes; [In,
		/// Out] copies them back.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_GetMACAddress(RfidHandle handle, [In, Out] byte[] mac);

		#region direct tag functions
		/// <summary>
		/// These calls take no flags. Several of their parms hold arrays or S_DATA references, so
		/// each goes as a pointer to memory the caller lays out. TagWriteEpcParms.Length puts the
		/// EPC inline: two words give 16 + 4 = 20 bytes.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWriteEPC(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWritePC(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWriteAccPwd(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWriteKillPwd(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// TagWriteUserParms.Length counts a pointer rather than the words: 16 + 8 = 24 bytes on a
		/// 64-bit process.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagWriteUser(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadEPC(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadTID(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadPC(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadAccPwd(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadKillPwd(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// The length counts the 16-byte header plus the pointer to the words read, 24 bytes on a
		/// 64-bit process.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagReadUser(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagRawLock(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// The length is 24 + IntPtr.Size, so 32 bytes on a 64-bit process. With setPermalock false
		/// the call reads the mask back into the parms.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagBlockPermalock(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagRawKill(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// InternalTagInventoryParms measures 10 + IntPtr.Size, 18 bytes on a 64-bit process. A
		/// tagStopCount of 0 reports every tag.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagSearchAny(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// The length is 8 + IntPtr.Size, 16 bytes on a 64-bit process.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagSearchOne(RfidHandle handle, IntPtr pParms);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CTagRanging(RfidHandle handle, IntPtr pParms);

		/// <summary>
		/// Unlike the other tag operations these take the parms object itself, marked [In], so it
		/// is copied to the driver and nothing comes back. Its length is 8, taken from
		/// ReadProtectParms because the subclass adds no fields.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CCustTagReadProtect(RfidHandle handle, [In] InternalCustCmdTagReadProtectParms parms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CCustTagResetReadProtect(RfidHandle handle, [In] InternalCustCmdTagReadProtectParms parms, uint flags);

		/// <summary>
		/// EASParms' bool marshals by default as a 4-byte BOOL, making the layout 12 bytes: length,
		/// access password and flag.
		/// </summary>
		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CCustTagEASConfig(RfidHandle handle, [In] InternalCustCmdEASParms parms, uint flags);

		[DllImport(DRIVER)]
		public static extern Result RFID_18K6CCustTagEASAlarm(RfidHandle handle, [In] InternalCustCmdEASParms parms, uint flags);
		#endregion
	}
}
