/*
 * Exercises the radio-level and MAC-level calls of Linkage against a freshly opened radio. Most
 * tests set a value and read it back into a local that starts at a value it can't already match.
 * Others check the result code a call returns when the radio or carrier is in the wrong state for
 * it.
 */
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class RadioTests
	{
		[Fact]
		public void RegistersReadBackWhatWasWritten()
		{
			Linkage link = Reader.Open();
			uint value = 0;
			ushort bypass = 0;

			// MAC registers take 32-bit values and bypass registers take 16-bit ones, which is why
			// the bypass read goes into a ushort.
			Assert.Equal(Result.OK, link.MacWriteRegister(0x0700, 0xDEADBEEF));
			Assert.Equal(Result.OK, link.MacReadRegister(0x0700, ref value));
			Assert.Equal(0xDEADBEEF, value);
			Assert.Equal(Result.OK, link.MacBypassWriteRegister(0x0400, 0xBEEF));
			Assert.Equal(Result.OK, link.MacBypassReadRegister(0x0400, ref bypass));
			Assert.Equal(0xBEEF, bypass);
		}

		[Fact]
		public void ModesReadBackWhatWasSet()
		{
			Linkage link = Reader.Open();
			// Each local starts at UNKNOWN so that a passing assertion proves the get call filled
			// it in.
			RadioOperationMode mode = RadioOperationMode.UNKNOWN;
			RadioPowerState state = RadioPowerState.UNKNOWN;
			ResponseMode response = ResponseMode.UNKNOWN;

			Assert.Equal(Result.OK, link.RadioSetOperationMode(RadioOperationMode.NONCONTINUOUS));
			Assert.Equal(Result.OK, link.RadioGetOperationMode(ref mode));
			Assert.Equal(RadioOperationMode.NONCONTINUOUS, mode);
			Assert.Equal(Result.OK, link.RadioSetPowerState(RadioPowerState.STANDBY));
			Assert.Equal(Result.OK, link.RadioGetPowerState(ref state));
			Assert.Equal(RadioPowerState.STANDBY, state);
			Assert.Equal(Result.OK, link.RadioSetResponseDataMode(ResponseType.DATA, ResponseMode.NORMAL));
			Assert.Equal(Result.OK, link.RadioGetResponseDataMode(ResponseType.DATA, ref response));
			Assert.Equal(ResponseMode.NORMAL, response);
		}

		[Fact]
		public void LinkProfilesReadAsTheRadioHoldsThem()
		{
			Linkage link = Reader.Open();
			uint current = 0;
			ushort value = 0;
			RadioLinkProfile profile = new RadioLinkProfile();

			Assert.Equal(Result.OK, link.RadioSetCurrentLinkProfile(1));
			Assert.Equal(Result.OK, link.RadioGetCurrentLinkProfile(ref current));
			Assert.Equal(1u, current);
			Assert.Equal(Result.OK, link.RadioGetLinkProfile(1, profile));
			// The fields are widened to ulong so values of different integer types fit one array
			// and one comparison. The expected numbers are what the radio holds for profile 1; the
			// test never sets them.
			Assert.Equal(new ulong[] { 1, 0x1002, 2, 1, 8, 4, 1, 6, 5 }, new ulong[] { profile.enabled, profile.profileId,
				profile.profileVersion, profile.denseReaderMode, profile.widebandRssiSamples, profile.narrowbandRssiSamples,
				profile.realtimeRssiEnabled, profile.realtimeWidebandRssiSamples, profile.realtimeNarrowbandRssiSamples });
			Assert.Equal(RadioProtocol.GEN2, profile.profileProtocol);
			// IsType fails unless profileConfig is exactly RadioLinkProfileConfig, and it returns
			// the config typed so its modulation and timing fields can be checked.
			RadioLinkProfileConfig config = Assert.IsType<RadioLinkProfileConfig>(profile.profileConfig);
			Assert.Equal(ModulationType.PR_ASK, config.modulationType);
			Assert.Equal(DataDifference.HALF_TARI, config.data01Difference);
			Assert.Equal(DivideRatio.DR_64_3, config.divideRatio);
			Assert.Equal(MillerNumber.M_4, config.millerNumber);
			Assert.Equal(Result.OK, link.RadioWriteLinkProfileRegister(1, 0x0010, 0x1234));
			Assert.Equal(Result.OK, link.RadioReadLinkProfileRegister(1, 0x0010, ref value));
			Assert.Equal(0x1234, value);
		}

		[Fact]
		public void CarrierWaveTurnsOnAndOffOnce()
		{
			Linkage link = Reader.Open();

			// The carrier is off after Open, so turning it off is refused first. Turning it on
			// succeeds once, and a second on is refused until it has been turned off.
			Assert.Equal(Result.CURRENTLY_NOT_ALLOWED, link.RadioTurnCarrierWaveOff());
			Assert.Equal(Result.OK, link.RadioTurnCarrierWaveOn());
			Assert.Equal(Result.CURRENTLY_NOT_ALLOWED, link.RadioTurnCarrierWaveOn());
			Assert.Equal(Result.OK, link.RadioTurnCarrierWaveOff());
		}

		[Fact]
		public void AntennaPortsFollowTheirStateAndConfiguration()
		{
			Linkage link = Reader.Open();
			AntennaPortStatus status = new AntennaPortStatus();
			AntennaPortConfig config = new AntennaPortConfig { powerLevel = 300, dwellTime = 2000, numberInventoryCycles = 8 };
			AntennaPortConfig read = new AntennaPortConfig();

			Assert.Equal(Result.OK, link.AntennaPortSetState(1, AntennaPortState.ENABLED));
			Assert.Equal(Result.OK, link.AntennaPortGetStatus(1, status));
			Assert.Equal(AntennaPortState.ENABLED, status.state);
			Assert.Equal(Result.OK, link.AntennaPortSetConfiguration(1, config));
			Assert.Equal(Result.OK, link.AntennaPortGetConfiguration(1, read));
			Assert.Equal(new uint[] { 300, 2000, 8 }, new[] { read.powerLevel, read.dwellTime, read.numberInventoryCycles });
			// Port 4 is refused with INVALID_PARAMETER, while port 1 was accepted above.
			Assert.Equal(Result.INVALID_PARAMETER, link.AntennaPortSetState(4, AntennaPortState.ENABLED));
		}

		[Fact]
		public void OperationsStopOnlyOnAnOpenRadio()
		{
			Linkage link = Reader.Open();

			// With the radio open, cancel and abort return OK even though no operation was
			// started. After RadioClose, the same calls report RADIO_NOT_OPEN.
			Assert.Equal(Result.OK, link.RadioCancelOperation(0));
			Assert.Equal(Result.OK, link.RadioAbortOperation(0));
			Assert.Equal(Result.OK, link.RadioClose());
			Assert.Equal(Result.RADIO_NOT_OPEN, link.RadioCancelOperation(0));
			Assert.Equal(Result.RADIO_NOT_OPEN, link.RadioAbortOperation(0));
		}

		[Fact]
		public void MacInformationAndMaintenanceReachTheMac()
		{
			Linkage link = Reader.Open();
			MacVersion version = new MacVersion();
			byte[] mac = new byte[6];
			MacRegion region = MacRegion.FCC;
			uint value = 1;
			// The stand-in's MAC keeps the last tag error in register 5.
			const ushort MAC_ERROR = 0x0005;

			Assert.Equal(Result.OK, link.MacGetVersion(version));
			Assert.Equal(new uint[] { 2, 4, 0 }, new[] { version.major, version.minor, version.patch });
			Assert.Equal(Result.OK, link.GetMACAddress(mac));
			Assert.Equal(new byte[] { 2, 0, 0, 0, 1, 0 }, mac);
			// IntPtr.Zero is passed for the region's extra data in both the set call and the get
			// call.
			Assert.Equal(Result.OK, link.MacSetRegion(MacRegion.ETSI, System.IntPtr.Zero));
			Assert.Equal(Result.OK, link.MacGetRegion(ref region, System.IntPtr.Zero));
			Assert.Equal(MacRegion.ETSI, region);

			// Access password 1 is not the tag's, so the read fails with ACCESS_DENIED and the MAC
			// records that code in its error register.
			Assert.Equal(Result.ACCESS_DENIED, link.Tag18K6CReadPC(new TagReadPcParms { accessPassword = 1 }));
			Assert.Equal(Result.OK, link.MacReadRegister(MAC_ERROR, ref value));
			// The cast is unchecked so that a code outside the uint range still converts to the
			// bit pattern the register holds.
			Assert.Equal(unchecked((uint)Result.ACCESS_DENIED), value);
			Assert.Equal(Result.OK, link.MacClearError());
			Assert.Equal(Result.OK, link.MacReadRegister(MAC_ERROR, ref value));
			Assert.Equal(0u, value);

			Assert.Equal(Result.OK, link.MacWriteRegister(0x0700, 7));
			// The soft reset returns register 0x0700 to zero, undoing the 7 written just before
			// it, as the read that follows shows.
			Assert.Equal(Result.OK, link.MacReset(MacResetType.SOFT));
			Assert.Equal(Result.OK, link.MacReadRegister(0x0700, ref value));
			Assert.Equal(0u, value);
		}

		[Fact]
		public void GpioFollowsTheMask()
		{
			Linkage link = Reader.Open();
			uint value = 0;

			// Configuration changes only the bits set in the mask. Setting 0x05 under mask 0x0F,
			// then 0x02 under mask 0x03, gives (0x05 & ~0x03) | 0x02 = 0x06.
			Assert.Equal(Result.OK, link.RadioSetGpioPinsConfiguration(0x0F, 0x05));
			Assert.Equal(Result.OK, link.RadioSetGpioPinsConfiguration(0x03, 0x02));
			Assert.Equal(Result.OK, link.RadioGetGpioPinsConfiguration(ref value));
			Assert.Equal(0x06u, value);
			// Pin writes follow the same rule: 0x0A, then bit 0 taken from 0x0F, gives 0x0B.
			// Reading through mask 0x07 then returns 0x0B & 0x07 = 0x03.
			Assert.Equal(Result.OK, link.RadioWriteGpioPins(0x0F, 0x0A));
			Assert.Equal(Result.OK, link.RadioWriteGpioPins(0x01, 0x0F));
			Assert.Equal(Result.OK, link.RadioReadGpioPins(0x07, ref value));
			Assert.Equal(0x03u, value);
		}
	}
}
