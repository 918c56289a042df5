namespace RalveTor.Constants
{
	/// <summary>
	/// What each driver call answers; OUT_OF_MEMORY and DRIVER_MISMATCH are also set by Linkage
	/// itself.
	/// </summary>
	public enum Result
	{
		OK						= 0,
		INVALID_HANDLE			= -1,
		INVALID_PARAMETER		= -2,
		BUFFER_TOO_SMALL		= -3,
		OUT_OF_MEMORY			= -4,
		DRIVER_MISMATCH			= -5,
		RADIO_NOT_PRESENT		= -6,
		RADIO_NOT_OPEN			= -7,
		CURRENTLY_NOT_ALLOWED	= -8,
		NO_TAG					= -9,
		ACCESS_DENIED			= -10
	}

	public enum LibraryMode
	{
		DEFAULT
	}

	public enum MacMode
	{
		DEFAULT
	}

	public enum RadioOperationMode
	{
		CONTINUOUS,
		NONCONTINUOUS,
		UNKNOWN
	}

	public enum RadioPowerState
	{
		FULL,
		STANDBY,
		UNKNOWN
	}

	public enum RadioProtocol
	{
		GEN2,
		UNKNOWN
	}

	public enum ModulationType
	{
		DSB_ASK,
		PR_ASK,
		UNKNOWN
	}

	public enum DataDifference
	{
		HALF_TARI,
		ONE_TARI,
		UNKNOWN
	}

	public enum DivideRatio
	{
		DR_8,
		DR_64_3,
		UNKNOWN
	}

	public enum MillerNumber
	{
		FM0,
		M_4,
		UNKNOWN
	}

	public enum AntennaPortState
	{
		DISABLED,
		ENABLED,
		UNKNOWN
	}

	public enum MemoryBank
	{
		RESERVED,
		EPC,
		TID,
		USER,
		UNKNOWN
	}

	/// <summary>
	/// What a select command sets: one of the inventoried flags, or the SL flag.
	/// </summary>
	public enum Target
	{
		S0,
		SELECTED,
		UNKNOWN
	}

	/// <summary>
	/// What a select command does to the target of matching and of other tags.
	/// </summary>
	public enum Action
	{
		ASLINVA_DSLINVB,
		ASLINVA_NOTHING,
		UNKNOWN
	}

	public enum Selected
	{
		ALL,
		ASSERTED,
		UNKNOWN
	}

	public enum Session
	{
		S0,
		S1,
		UNKNOWN
	}

	public enum SessionTarget
	{
		A,
		B,
		UNKNOWN
	}

	public enum SingulationAlgorithm
	{
		FIXEDQ,
		DYNAMICQ,
		UNKNOWN
	}

	public enum ResponseType
	{
		DATA,
		UNKNOWN
	}

	public enum ResponseMode
	{
		COMPACT,
		NORMAL,
		UNKNOWN
	}

	public enum FwUpdateFlags
	{
		NONE
	}

	public enum MacResetType
	{
		SOFT
	}

	public enum MacRegion
	{
		FCC,
		ETSI
	}
}
