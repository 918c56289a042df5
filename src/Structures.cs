using System;
using System.Runtime.InteropServices;
using RalveTor.Constants;

namespace RalveTor.Structures
{
	[StructLayout(LayoutKind.Sequential)]
	public class LibraryVersion
	{
		public uint major;
		public uint minor;
		public uint patch;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class MacVersion
	{
		public uint major;
		public uint minor;
		public uint patch;
	}

	public class RadioInformation
	{
		public uint length;
		public LibraryVersion driverVersion = new LibraryVersion();
		// The value RadioOpen takes to open this radio.
		public uint cookie;
	}

	public class RadioEnumeration
	{
		public uint length;
		public uint totalLength;
		public uint countRadios;
		public RadioInformation[] radioInfo;
	}

	/// <summary>
	/// The protocol-specific part of a link profile; RadioLinkProfileConfig is the Gen2 one.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class ProfileConfig
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public class RadioLinkProfileConfig : ProfileConfig
	{
		public ModulationType modulationType;
		public DataDifference data01Difference;
		public DivideRatio divideRatio;
		public MillerNumber millerNumber;
	}

	public class RadioLinkProfile
	{
		// The fields that RadioGetLinkProfile reads take 48 bytes, the Gen2 configuration follows.
		public uint length = 48 + (uint)Marshal.SizeOf(typeof(RadioLinkProfileConfig));
		public uint enabled;
		public ulong profileId;
		public uint profileVersion;
		public RadioProtocol profileProtocol;
		public uint denseReaderMode;
		public uint widebandRssiSamples;
		public uint narrowbandRssiSamples;
		public uint realtimeRssiEnabled;
		public uint realtimeWidebandRssiSamples;
		public uint realtimeNarrowbandRssiSamples;
		public ProfileConfig profileConfig;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class AntennaPortStatus
	{
		public AntennaPortState state;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class AntennaPortConfig
	{
		public uint powerLevel;
		public uint dwellTime;
		public uint numberInventoryCycles;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class SelectMask
	{
		public MemoryBank bank;
		// Offset and count are in bits.
		public uint offset;
		public uint count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] mask = new byte[32];
	}

	[StructLayout(LayoutKind.Sequential)]
	public class SelectAction
	{
		public Target target;
		public RalveTor.Constants.Action action;
	}

	public class SelectCriterion
	{
		public SelectMask mask = new SelectMask();
		public SelectAction action = new SelectAction();
	}

	public class SelectCriteria
	{
		public uint countCriteria;
		public SelectCriterion[] pCriteria;
	}

	// Packed so that it takes exactly the 70 bytes that Get18K6CPostMatchCriteria counts.
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public class SingulationMask
	{
		// Offset and count are in bits.
		public uint offset;
		public uint count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
		public byte[] mask = new byte[62];
	}

	public class SingulationCriterion
	{
		public uint match;
		public SingulationMask mask = new SingulationMask();
	}

	public class SingulationCriteria
	{
		public uint countCriteria;
		public SingulationCriterion[] pCriteria;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagGroup
	{
		public Selected selected;
		public Session session;
		public SessionTarget target;
	}

	/// <summary>
	/// The parameters of one singulation algorithm; length tells the driver which layout it holds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class SingulationAlgorithmParms
	{
		public uint length;

		public SingulationAlgorithmParms()
		{
			length = (uint)Marshal.SizeOf(GetType());
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public class FixedQParms : SingulationAlgorithmParms
	{
		public uint qValue;
		public uint retryCount;
		public uint toggleTarget;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class DynamicQParms : SingulationAlgorithmParms
	{
		public uint startQValue;
		public uint minQValue;
		public uint maxQValue;
		public uint retryCount;
		public uint toggleTarget;
	}

	public class QueryParms
	{
		public TagGroup tagGroup;
		public SingulationAlgorithmParms singulationParms;
	}

	// The parms of the tag operations: each length covers its own layout, and the words that an
	// operation reports reach pCallback.

	[StructLayout(LayoutKind.Sequential)]
	public class InventoryParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(InventoryParms));
		public CallbackDelegate pCallback;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class ReadParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(ReadParms));
		public uint accessPassword;
		public MemoryBank bank;
		// Offset and count are in words.
		public uint offset;
		public uint count;
		public CallbackDelegate pCallback;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class WriteParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(WriteParms));
		public uint accessPassword;
		public MemoryBank bank;
		public uint offset;
		public uint count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public ushort[] data = new ushort[32];
	}

	[StructLayout(LayoutKind.Sequential)]
	public class BlockWriteParms : WriteParms
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public class BlockEraseParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(BlockEraseParms));
		public uint accessPassword;
		public MemoryBank bank;
		public uint offset;
		public uint count;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class PermalockParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(PermalockParms));
		public uint accessPassword;
		// Offset and count are in mask words, one bit a block.
		public uint offset;
		public uint count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public ushort[] mask = new ushort[4];
	}

	[StructLayout(LayoutKind.Sequential)]
	public class KillParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(KillParms));
		public uint accessPassword;
		public uint killPassword;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class LockParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(LockParms));
		public uint accessPassword;
		public MemoryBank bank;
		// True locks the bank against writes, false unlocks it.
		public bool locked;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class ReadProtectParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(ReadProtectParms));
		public uint accessPassword;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class EASParms
	{
		public uint length = (uint)Marshal.SizeOf(typeof(EASParms));
		public uint accessPassword;
		public bool enableEAS;
	}

	// The custom-command forms carry the same fields as the standard ones.

	[StructLayout(LayoutKind.Sequential)]
	public class InternalCustCmdTagReadProtectParms : ReadProtectParms
	{
	}

	[StructLayout(LayoutKind.Sequential)]
	public class InternalCustCmdEASParms : EASParms
	{
	}

	public class NonVolatileMemoryBlock
	{
		// A byte address in nonvolatile memory, and the number of bytes at pData to store there.
		public uint address;
		public uint length;
		public IntPtr pData;
		public uint flags;
	}

	/// <summary>
	/// Tag memory words: the EPC that TagWriteEpcParms carries, or the words Tag18K6CReadUser
	/// returns.
	/// </summary>
	public class S_DATA
	{
		public ushort[] data;

		public S_DATA(short[] words)
		{
			data = Array.ConvertAll(words, word => (ushort)word);
		}

		public short[] ToShorts()
		{
			return Array.ConvertAll(data, word => (short)word);
		}

		public int GetLength()
		{
			return data.Length;
		}
	}

	// The direct tag calls: offsets and counts are in words, the EPC's counted from its first
	// word after the PC.

	[StructLayout(LayoutKind.Sequential)]
	public class TagReadEpcParms
	{
		public uint accessPassword;
		public ushort offset;
		public ushort count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public ushort[] epc = new ushort[32];
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagReadTidParms
	{
		public uint accessPassword;
		public ushort offset;
		public ushort count;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public ushort[] tid = new ushort[32];
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagReadPcParms
	{
		public uint accessPassword;
		public ushort pc;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagWritePcParms
	{
		public uint accessPassword;
		public ushort pc;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagReadPwdParms
	{
		public uint accessPassword;
		public uint password;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagWritePwdParms
	{
		public uint accessPassword;
		public uint password;
	}

	public class TagReadUserParms
	{
		// The 16-byte header, then the pointer to the words read.
		public uint length = 16 + (uint)IntPtr.Size;
		public uint accessPassword;
		public uint retryCount;
		public ushort offset;
		public ushort count;
		public S_DATA pData;
	}

	public class TagWriteUserParms
	{
		public uint accessPassword;
		public uint retryCount;
		public ushort offset;
		public ushort count;
		public ushort[] pData;

		// The 16-byte header, then the pointer to the words to write.
		public uint Length
		{
			get { return 16 + (uint)IntPtr.Size; }
		}
	}

	public class TagWriteEpcParms
	{
		public uint accessPassword;
		public uint retryCount;
		public ushort offset;
		public ushort count;
		public S_DATA epc;

		// The 16-byte header, then the EPC words inline.
		public uint Length
		{
			get { return 16 + 2 * (uint)epc.GetLength(); }
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagLockParms
	{
		public uint accessPassword;
		public MemoryBank bank;
		public bool locked;
	}

	public class TagBlockPermalockParms
	{
		// The 24-byte header, then the pointer to the mask words.
		public uint length = 24 + (uint)IntPtr.Size;
		public uint accessPassword;
		// True permalocks the blocks set in mask; false reads the mask back into it.
		public bool setPermalock;
		public uint retryCount;
		public uint flags;
		public ushort count;
		public ushort offset;
		public ushort[] mask;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class TagKillParms
	{
		public uint accessPassword;
		public uint killPassword;
	}

	public class InternalTagInventoryParms
	{
		// Length, flags and the stop count take 10 bytes, the callback pointer follows.
		public uint length = 10 + (uint)IntPtr.Size;
		public uint flags;
		// How many tags to report at the most; 0 reports all.
		public ushort tagStopCount;
		public CallbackDelegate pCallback;
	}

	public class InternalTagRangingParms : InternalTagInventoryParms
	{
	}

	public class InternalTagSearchOneParms
	{
		public uint length = 8 + (uint)IntPtr.Size;
		public bool avgRssi;
		public CallbackDelegate pCallback;
	}
}
