/*
 * Runs Linkage's direct tag calls on a Linkage taken from Reader.Open. Each test asserts the
 * Result first and then the words the call filled into its parms, so a failed call and a wrong
 * value show up separately. The second test writes and then reads back through the matching read.
 * The third checks that lock, permalock and kill change what later calls see.
 */
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class DirectTagTests
	{
		[Fact]
		public void ReadsReturnTheTagsMemory()
		{
			Linkage link = Reader.Open();
			// Offset 1 and count 2 ask for the EPC's second and third words. Only the first count
			// entries of the 32-word epc array are compared, through the range [0..2].
			TagReadEpcParms epc = new TagReadEpcParms { accessPassword = Reader.ACCESS, offset = 1, count = 2 };
			TagReadTidParms tid = new TagReadTidParms { accessPassword = Reader.ACCESS, count = 2 };
			TagReadPcParms pc = new TagReadPcParms { accessPassword = Reader.ACCESS };
			TagReadPwdParms access = new TagReadPwdParms { accessPassword = Reader.ACCESS };
			TagReadPwdParms kill = new TagReadPwdParms { accessPassword = Reader.ACCESS };
			// pData starts null; the test expects it to hold exactly count words afterwards, the
			// ones at offsets 4 and 5.
			TagReadUserParms user = new TagReadUserParms { accessPassword = Reader.ACCESS, offset = 4, count = 2 };

			Assert.Equal(Result.OK, link.Tag18K6CReadEPC(epc));
			Assert.Equal(new ushort[] { 0x1001, 0x1002 }, epc.epc[0..2]);
			Assert.Equal(Result.OK, link.Tag18K6CReadTID(tid));
			Assert.Equal(new ushort[] { 0xE280, 0x1100 }, tid.tid[0..2]);
			Assert.Equal(Result.OK, link.Tag18K6CReadPC(pc));
			// pc.pc is a ushort that widens to int, so Assert.Equal compares it with 0x3000 as
			// ints.
			Assert.Equal(0x3000, pc.pc);
			Assert.Equal(Result.OK, link.Tag18K6CReadAccPwd(access));
			Assert.Equal(Reader.ACCESS, access.password);
			Assert.Equal(Result.OK, link.Tag18K6CReadKillPwd(kill));
			Assert.Equal(Reader.KILL, kill.password);
			Assert.Equal(Result.OK, link.Tag18K6CReadUser(user));
			Assert.Equal(new ushort[] { 0x0104, 0x0105 }, user.pData.data);
		}

		[Fact]
		public void WritesReadBackThroughTheMatchingRead()
		{
			Linkage link = Reader.Open();
			TagReadEpcParms epc = new TagReadEpcParms { accessPassword = Reader.ACCESS, count = 2 };
			TagReadPcParms pc = new TagReadPcParms { accessPassword = Reader.ACCESS };
			TagReadUserParms user = new TagReadUserParms { accessPassword = Reader.ACCESS, offset = 1, count = 2 };
			// The access password here is already the new one, 0x33334444, because these reads run
			// after WriteAccPwd. The object is reused for both reads, each overwriting password.
			TagReadPwdParms password = new TagReadPwdParms { accessPassword = 0x33334444 };

			Assert.Equal(Result.OK, link.Tag18K6CWriteEPC(new TagWriteEpcParms { accessPassword = Reader.ACCESS, count = 2, epc = new S_DATA(new short[] { 0x0ABC, 0x0DEF }) }));
			Assert.Equal(Result.OK, link.Tag18K6CReadEPC(epc));
			Assert.Equal(new ushort[] { 0x0ABC, 0x0DEF }, epc.epc[0..2]);
			Assert.Equal(Result.OK, link.Tag18K6CWritePC(new TagWritePcParms { accessPassword = Reader.ACCESS, pc = 0x2000 }));
			Assert.Equal(Result.OK, link.Tag18K6CReadPC(pc));
			Assert.Equal(0x2000, pc.pc);
			Assert.Equal(Result.OK, link.Tag18K6CWriteUser(new TagWriteUserParms { accessPassword = Reader.ACCESS, offset = 1, count = 2, pData = new ushort[] { 0x7777, 0x8888 } }));
			Assert.Equal(Result.OK, link.Tag18K6CReadUser(user));
			Assert.Equal(new ushort[] { 0x7777, 0x8888 }, user.pData.data);

			// The kill password is written while Reader.ACCESS still holds; the access password
			// changes last, so both writes can use it.
			Assert.Equal(Result.OK, link.Tag18K6CWriteKillPwd(new TagWritePwdParms { accessPassword = Reader.ACCESS, password = 0x11112222 }));
			Assert.Equal(Result.OK, link.Tag18K6CWriteAccPwd(new TagWritePwdParms { accessPassword = Reader.ACCESS, password = 0x33334444 }));
			Assert.Equal(Result.OK, link.Tag18K6CReadKillPwd(password));
			Assert.Equal(0x11112222u, password.password);
			Assert.Equal(Result.OK, link.Tag18K6CReadAccPwd(password));
			Assert.Equal(0x33334444u, password.password);
		}

		[Fact]
		public void LockPermalockAndKillTakeEffect()
		{
			Linkage link = Reader.Open();
			// setPermalock defaults to false, so this parms reads the permalock bits back. Its
			// mask starts null and is expected to return holding count words.
			TagBlockPermalockParms readMask = new TagBlockPermalockParms { accessPassword = Reader.ACCESS, count = 1 };

			Assert.Equal(Result.OK, link.Tag18K6CRawLock(new TagLockParms { accessPassword = Reader.ACCESS, bank = MemoryBank.USER, locked = true }));
			// count 1 matches pData's single word, so the argument checks pass and the refusal
			// comes from the lock as ACCESS_DENIED.
			Assert.Equal(Result.ACCESS_DENIED, link.Tag18K6CWriteUser(new TagWriteUserParms { accessPassword = Reader.ACCESS, count = 1, pData = new ushort[1] }));
			Assert.Equal(Result.OK, link.Tag18K6CBlockLock(new TagBlockPermalockParms { accessPassword = Reader.ACCESS, setPermalock = true, count = 1, mask = new ushort[] { 0x00FF } }));
			Assert.Equal(Result.OK, link.Tag18K6CBlockLock(readMask));
			Assert.Equal(new ushort[] { 0x00FF }, readMask.mask);
			Assert.Equal(Result.OK, link.Tag18K6CRawKill(new TagKillParms { accessPassword = Reader.ACCESS, killPassword = Reader.KILL }));
			// The first tag listed is expected to have first EPC word 0x2000, the value the
			// inventory test expects of the second tag.
			Assert.Equal(0x2000, Reader.Inventory(link)[0][1]);
		}
	}
}
