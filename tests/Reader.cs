using System.Collections.Generic;
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

// All tests share the driver stand-in's one state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalveTor.Tests
{
	/// <summary>
	/// Starts the driver afresh and opens its first radio, as a caller of Linkage does.
	/// </summary>
	static class Reader
	{
		// The passwords of the first tag in the stand-in's field.
		public const uint ACCESS = 0x01234560;
		public const uint KILL = 0x76543210;

		public static Linkage Open()
		{
			Linkage link = new Linkage();
			Assert.Equal(Result.OK, link.Startup(new LibraryVersion(), LibraryMode.DEFAULT, "127.0.0.1", 1515, 1000));
			RadioEnumeration radios = new RadioEnumeration();
			Assert.Equal(Result.OK, link.RetrieveAttachedRadiosList(radios, 0));
			Assert.Equal(Result.OK, link.RadioOpen(radios.radioInfo[0].cookie, MacMode.DEFAULT));
			return link;
		}

		// The PC and EPC words of each tag that an inventory reports.
		public static List<ushort[]> Inventory(Linkage link)
		{
			List<ushort[]> tags = new List<ushort[]>();
			InventoryParms parms = new InventoryParms();
			parms.pCallback = (count, words) => tags.Add(words);
			Assert.Equal(Result.OK, link.Tag18K6CInventory(parms, 0));
			return tags;
		}
	}
}
