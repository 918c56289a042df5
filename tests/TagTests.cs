/*
 * Drives 18K6C tag access through Linkage against the tags in the reader's field. It covers word
 * writes, block writes and erases on user memory, locks and permalocks, read protection, EAS,
 * kill, and the search calls. Reader.ACCESS and Reader.KILL are the first tag's passwords.
 * Reader.Inventory collects the tags an inventory reports, and its count shows the effect of read
 * protection and kill.
 */
using System.Collections.Generic;
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class TagTests
	{
		[Fact]
		public void WordsWrittenOrErasedReadBack()
		{
			Linkage link = Reader.Open();
			WriteParms write = new WriteParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, offset = 2, count = 3, data = { [0] = 0x1111, [1] = 0x2222, [2] = 0x3333 } };
			BlockWriteParms blockWrite = new BlockWriteParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, offset = 5, count = 2, data = { [0] = 0x4444, [1] = 0x5555 } };
			BlockEraseParms erase = new BlockEraseParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, offset = 3, count = 1 };
			ushort[] words = null;
			// The callback keeps only the words of the last report, so words stays null unless the
			// read reports data.
			ReadParms read = new ReadParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, offset = 1, count = 7, pCallback = (count, data) => words = data };

			Assert.Equal(Result.OK, link.Tag18K6CWrite(write, 0));
			Assert.Equal(Result.OK, link.Tag18K6CBlockWrite(blockWrite, 0));
			Assert.Equal(Result.OK, link.Tag18K6CBlockErase(erase, 0));
			Assert.Equal(Result.OK, link.Tag18K6CRead(read, 0));
			// The read covers words 1 to 7. Word 2 holds 0x1111 from the write, and word 3 held
			// 0x2222 until the erase zeroed it. Word 4 keeps 0x3333, words 5 and 6 hold the block
			// write, and words 1 and 7 keep the tag's own contents.
			Assert.Equal(new ushort[] { 0x0101, 0x1111, 0, 0x3333, 0x4444, 0x5555, 0 }, words);
		}

		[Fact]
		public void ProtectionTakesEffectOnLaterCalls()
		{
			Linkage link = Reader.Open();
			// Offset is left at its default, so this write aims at the start of the user bank,
			// which the lock below closes.
			WriteParms write = new WriteParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, count = 1 };
			PermalockParms permalock = new PermalockParms { accessPassword = Reader.ACCESS, offset = 1, count = 2, mask = { [0] = 0x8001, [1] = 0x00F0 } };
			TagBlockPermalockParms readMask = new TagBlockPermalockParms { accessPassword = Reader.ACCESS, offset = 1, count = 2, mask = new ushort[2] };
			ReadProtectParms protect = new ReadProtectParms { accessPassword = Reader.ACCESS };
			EASParms eas = new EASParms { accessPassword = Reader.ACCESS };

			Assert.Equal(Result.OK, link.Tag18K6CLock(new LockParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, locked = true }, 0));
			// Once the user bank is locked, a write with the right password still fails with
			// ACCESS_DENIED.
			Assert.Equal(Result.ACCESS_DENIED, link.Tag18K6CWrite(write, 0));

			Assert.Equal(Result.OK, link.Tag18K6CPermaLock(permalock, 0));
			// Tag18K6CBlockLock reads the permalock bits back into readMask.mask, which was
			// allocated with count words beforehand.
			Assert.Equal(Result.OK, link.Tag18K6CBlockLock(readMask));
			Assert.Equal(new ushort[] { 0x8001, 0x00F0 }, readMask.mask);

			Assert.Equal(Result.OK, link.Tag18K6CReadProtect(protect, 0));
			// A read-protected tag drops out of the inventory, so three tags become two until the
			// protection is reset.
			Assert.Equal(2, Reader.Inventory(link).Count);
			Assert.Equal(Result.OK, link.Tag18K6CResetReadProtect(protect, 0));
			Assert.Equal(3, Reader.Inventory(link).Count);

			// The EAS alarm finds no tag until EAS has been enabled on one through
			// Tag18K6CEASConfig with enableEAS set.
			Assert.Equal(Result.NO_TAG, link.Tag18K6CEASAlarm(eas, 0));
			eas.enableEAS = true;
			Assert.Equal(Result.OK, link.Tag18K6CEASConfig(eas, 0));
			Assert.Equal(Result.OK, link.Tag18K6CEASAlarm(eas, 0));

			// A kill with access password 0 is refused. With the right access password, a tag is
			// killed and two remain, and the first of them has 0x2000 as its first EPC word.
			Assert.Equal(Result.ACCESS_DENIED, link.Tag18K6CKill(new KillParms { accessPassword = 0, killPassword = Reader.KILL }, 0));
			Assert.Equal(Result.OK, link.Tag18K6CKill(new KillParms { accessPassword = Reader.ACCESS, killPassword = Reader.KILL }, 0));
			List<ushort[]> tags = Reader.Inventory(link);
			Assert.Equal(2, tags.Count);
			Assert.Equal(0x2000, tags[0][1]);
		}

		[Fact]
		public void SearchesReportTheTagsFound()
		{
			Linkage link = Reader.Open();
			List<ushort[]> found = new List<ushort[]>();
			CallbackDelegate callback = (count, words) => found.Add(words);

			Assert.Equal(Result.OK, link.Tag18K6CSearchAny(new InternalTagInventoryParms { pCallback = callback }));
			Assert.Equal(3, found.Count);
			found.Clear();
			// tagStopCount 2 ends ranging after two tags, against the three that SearchAny
			// reported.
			Assert.Equal(Result.OK, link.Tag18K6CRanging(new InternalTagRangingParms { tagStopCount = 2, pCallback = callback }));
			Assert.Equal(2, found.Count);
			found.Clear();
			Assert.Equal(Result.OK, link.Tag18K6CSearchOne(new InternalTagSearchOneParms { pCallback = callback }));
			// SearchOne reports exactly one tag, whose word 1, the first EPC word after the PC, is
			// 0x1000.
			Assert.Equal(0x1000, Assert.Single(found)[1]);
		}

		[Fact]
		public void CustomCommandsProtectAsTheStandardOnes()
		{
			Linkage link = Reader.Open();
			InternalCustCmdTagReadProtectParms protect = new InternalCustCmdTagReadProtectParms { accessPassword = Reader.ACCESS };
			InternalCustCmdEASParms eas = new InternalCustCmdEASParms { accessPassword = Reader.ACCESS };

			// The custom-command forms must give the same inventory counts and EAS results as the
			// standard calls in the test above.
			Assert.Equal(Result.OK, link.Tag18K6CCustCmdReadProtect(protect, 0));
			Assert.Equal(2, Reader.Inventory(link).Count);
			Assert.Equal(Result.OK, link.Tag18K6CCustCmdResetReadProtect(protect, 0));
			Assert.Equal(3, Reader.Inventory(link).Count);

			Assert.Equal(Result.NO_TAG, link.Tag18K6CCustCmdEASAlarm(eas, 0));
			eas.enableEAS = true;
			Assert.Equal(Result.OK, link.Tag18K6CCustCmdEASConfig(eas, 0));
			Assert.Equal(Result.OK, link.Tag18K6CCustCmdEASAlarm(eas, 0));
		}
	}
}
