/*
 * Checks that OEM data written through Linkage reads back unchanged, in both the array form and
 * the single-word form. It also checks that nonvolatile memory blocks, given by byte address, show
 * up in the OEM data words. Each test opens its own link through Reader.Open before touching
 * memory.
 */
using System.Runtime.InteropServices;
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class MemoryTests
	{
		[Fact]
		public void OemDataReadsBackWhatWasWritten()
		{
			Linkage link = Reader.Open();
			uint[] read = new uint[3];
			uint word = 0;

			Assert.Equal(Result.OK, link.MacWriteOemData(0x30, 3, new uint[] { 11, 22, 33 }));
			Assert.Equal(Result.OK, link.MacReadOemData(0x30, 3, read));
			Assert.Equal(new uint[] { 11, 22, 33 }, read);
			Assert.Equal(Result.OK, link.MacWriteOemData(0x40, 0xCAFEF00D));
			Assert.Equal(Result.OK, link.MacReadOemData(0x40, ref word));
			Assert.Equal(0xCAFEF00D, word);
		}

		[Fact]
		public void NonvolatileBlocksLandWhereOemDataSeesThem()
		{
			Linkage link = Reader.Open();
			// The byte arrays are pinned so the pointers from AddrOfPinnedObject stay valid while
			// the update call runs; the handles are freed only after that call has returned.
			GCHandle first = GCHandle.Alloc(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, GCHandleType.Pinned);
			GCHandle second = GCHandle.Alloc(new byte[] { 9, 10, 11, 12 }, GCHandleType.Pinned);
			NonVolatileMemoryBlock[] blocks =
			{
				new NonVolatileMemoryBlock { address = 0x40, length = 8, pData = first.AddrOfPinnedObject() },
				new NonVolatileMemoryBlock { address = 0x80, length = 4, pData = second.AddrOfPinnedObject() }
			};
			uint[] read = new uint[2];
			uint word = 0;

			Assert.Equal(Result.OK, link.MacUpdateNonvolatileMemory(2, blocks, FwUpdateFlags.NONE));
			first.Free();
			second.Free();
			// Block byte address 0x40 lands at OEM word 0x10 (0x40 / 4), and 0x80 lands at 0x20.
			// Each four bytes form one word, low byte first, so bytes 1, 2, 3, 4 read as
			// 0x04030201.
			Assert.Equal(Result.OK, link.MacReadOemData(0x10, 2, read));
			Assert.Equal(new uint[] { 0x04030201, 0x08070605 }, read);
			Assert.Equal(Result.OK, link.MacReadOemData(0x20, ref word));
			Assert.Equal(0x0C0B0A09u, word);
		}
	}
}
