using System;
using System.Linq;
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class LinkageTests
	{
		[Fact]
		public void StartupFillsTheVersionAndShutdownEndsTheHandle()
		{
			Linkage link = new Linkage();
			LibraryVersion version = new LibraryVersion();

			Assert.Equal(Result.OK, link.Startup(version, LibraryMode.DEFAULT, "127.0.0.1", 1515, 1000));
			// Startup is expected to fill in version 1.2.0.
			Assert.Equal(new uint[] { 1, 2, 0 }, new[] { version.major, version.minor, version.patch });
			Assert.Equal(Result.OK, link.Shutdown());
			// After Shutdown, a call that needs the handle returns INVALID_HANDLE.
			Assert.Equal(Result.INVALID_HANDLE, link.RetrieveAttachedRadiosList(new RadioEnumeration(), 0));
		}

		[Fact]
		public void EachListedRadioOpensByItsCookie()
		{
			Linkage link = new Linkage();
			Assert.Equal(Result.OK, link.Startup(new LibraryVersion(), LibraryMode.DEFAULT, "127.0.0.1", 1515, 1000));
			RadioEnumeration radios = new RadioEnumeration();

			Assert.Equal(Result.OK, link.RetrieveAttachedRadiosList(radios, 0));
			Assert.Equal(2u, radios.countRadios);
			Assert.Equal(new uint[] { 0x100, 0x101 }, radios.radioInfo.Select(radio => radio.cookie));
			Assert.All(radios.radioInfo, radio => Assert.Equal(2u, radio.driverVersion.minor));
			// The listed cookies are 0x100 and 0x101, so 0x102 is not present.
			Assert.Equal(Result.RADIO_NOT_PRESENT, link.RadioOpen(0x102, MacMode.DEFAULT));
			Assert.Equal(Result.OK, link.RadioOpen(radios.radioInfo[1].cookie, MacMode.DEFAULT));
			Assert.Equal(Result.OK, link.RadioClose());
			// Closing a second time is an error, RADIO_NOT_OPEN, not a no-op.
			Assert.Equal(Result.RADIO_NOT_OPEN, link.RadioClose());
		}

		[Fact]
		public void InventoryReportsThePcAndEpcOfEachTag()
		{
			var tags = Reader.Inventory(Reader.Open());

			Assert.Equal(3, tags.Count);
			// Each entry is the PC then the EPC: here 0x3000 followed by six EPC words, seven
			// words in all.
			Assert.Equal(new ushort[] { 0x3000, 0x2000, 0x2001, 0x2002, 0x2003, 0x2004, 0x2005 }, tags[1]);
		}

		// What Linkage answers itself, before it reaches the driver.

		[Fact]
		public void StartupRefusesAnEmptyOrNullAddress()
		{
			Linkage link = new Linkage();

			// Both an empty and a null address are refused with INVALID_PARAMETER.
			Assert.Equal(Result.INVALID_PARAMETER, link.Startup(new LibraryVersion(), LibraryMode.DEFAULT, "", 1515, 1000));
			Assert.Equal(Result.INVALID_PARAMETER, link.Startup(new LibraryVersion(), LibraryMode.DEFAULT, null, 1515, 1000));
		}

		[Fact]
		public void CountsBeyondTheArrayAreRefused()
		{
			Linkage link = new Linkage();
			// A count of 2 against a one-element array is refused, so a count must not exceed the
			// array it describes.
			SelectCriteria select = new SelectCriteria { countCriteria = 2, pCriteria = new[] { new SelectCriterion() } };
			SingulationCriteria postMatch = new SingulationCriteria { countCriteria = 2, pCriteria = new[] { new SingulationCriterion() } };

			Assert.Equal(Result.INVALID_PARAMETER, link.Set18K6CSelectCriteria(select, 0));
			Assert.Equal(Result.INVALID_PARAMETER, link.Set18K6CPostMatchCriteria(postMatch, 0));
			Assert.Equal(Result.INVALID_PARAMETER, link.MacUpdateNonvolatileMemory(2, new[] { new NonVolatileMemoryBlock() }, FwUpdateFlags.NONE));
			// Three OEM words asked for into a two-word buffer.
			Assert.Equal(Result.INVALID_PARAMETER, link.MacReadOemData(0, 3, new uint[2]));
		}

		[Fact]
		public void SingulationParmsThatDoNotFitTheAlgorithmAreRefused()
		{
			Linkage link = Reader.Open();

			// FixedQParms fits only FIXEDQ and DynamicQParms only DYNAMICQ; UNKNOWN and null parms
			// are refused as well.
			Assert.Equal(Result.INVALID_PARAMETER, link.Get18K6CSingulationAlgorithmParameters(SingulationAlgorithm.FIXEDQ, new DynamicQParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Get18K6CSingulationAlgorithmParameters(SingulationAlgorithm.DYNAMICQ, new FixedQParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Get18K6CSingulationAlgorithmParameters(SingulationAlgorithm.UNKNOWN, new FixedQParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Get18K6CSingulationAlgorithmParameters(SingulationAlgorithm.FIXEDQ, null));
			// A bare SingulationAlgorithmParms, length 4, fits neither algorithm.
			Assert.Equal(Result.INVALID_PARAMETER, link.SetQueryParameters(new QueryParms { tagGroup = new TagGroup(), singulationParms = new SingulationAlgorithmParms() }, 0));
		}

		[Fact]
		public void DirectTagCallsRefuseNullParmsOrCountZero()
		{
			Linkage link = new Linkage();

			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadEPC(null));
			// A default TagReadEpcParms has count 0, which is refused just as null is; the default
			// TID and user reads are refused the same way.
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadEPC(new TagReadEpcParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadTID(new TagReadTidParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadPC(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadAccPwd(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadKillPwd(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CReadUser(new TagReadUserParms()));
			// A default TagWriteEpcParms has count 0 and a null epc.
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CWriteEPC(new TagWriteEpcParms()));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CWritePC(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CWriteAccPwd(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CWriteKillPwd(null));
			// A count of 2 against a one-word pData is refused.
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CWriteUser(new TagWriteUserParms { count = 2, pData = new ushort[1] }));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CRawLock(null));
			Assert.Equal(Result.INVALID_PARAMETER, link.Tag18K6CRawKill(null));
		}
	}
}
