/*
 * Connects to the reader whose address and port come from the command line, then drives Linkage in
 * this order: Startup, the radio list (which supplies the cookies), RadioOpen on the first cookie,
 * one inventory, RadioClose, then Shutdown. Each call's Result is printed. Only a failed Startup
 * ends the run early; a failed radio list skips straight to Shutdown.
 */
using System;
using RalveTor;
using RalveTor.Constants;
using RalveTor.Structures;

namespace RalveTor.Example
{
	/// <summary>
	/// Starts the driver for the reader at the address and port given, lists its radios, opens the
	/// first, runs one inventory, then closes the radio and shuts the driver down.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// The exit code is 2 for wrong usage, 1 for a failed Startup, and 0 for any run that
			// reached Shutdown, whatever the later Results were.
			if (2 != args.Length)
			{
				Console.WriteLine("usage: dotnet run --project example -- ADDRESS PORT");
				return 2;
			}

			Linkage link = new Linkage();
			LibraryVersion version = new LibraryVersion();
			// uint.Parse throws on a port that is not a non-negative number, so bad input ends the
			// program with an exception rather than a Result.
			Result ret = link.Startup(version, LibraryMode.DEFAULT, args[0], uint.Parse(args[1]), 1000);
			Console.WriteLine("Startup: {0}, library {1}.{2}.{3}", ret, version.major, version.minor, version.patch);
			if (Result.OK != ret)
				return 1;

			RadioEnumeration radios = new RadioEnumeration();
			ret = link.RetrieveAttachedRadiosList(radios, 0);
			Console.WriteLine("RetrieveAttachedRadiosList: {0}, {1} radio(s)", ret, radios.countRadios);
			for (int index = 0; index < radios.countRadios; ++index)
			{
				RadioInformation radio = radios.radioInfo[index];
				Console.WriteLine("  radio {0}: cookie 0x{1:X}, driver {2}.{3}.{4}", index, radio.cookie,
					radio.driverVersion.major, radio.driverVersion.minor, radio.driverVersion.patch);
			}

			if (Result.OK == ret && 0 < radios.countRadios)
			{
				Console.WriteLine("RadioOpen: {0}", link.RadioOpen(radios.radioInfo[0].cookie, MacMode.DEFAULT));

				InventoryParms parms = new InventoryParms();
				// words[0] is the PC and words 1 to count-1 are the EPC, each printed as four hex
				// digits, so EPC words 0x2000 and 0x2001 print as 20002001.
				parms.pCallback = (count, words) =>
				{
					string epc = "";
					for (int index = 1; index < count; ++index)
						epc += words[index].ToString("X4");
					Console.WriteLine("  tag: PC {0:X4}, EPC {1}", words[0], epc);
				};
				Console.WriteLine("Tag18K6CInventory: {0}", link.Tag18K6CInventory(parms, 0));

				Console.WriteLine("RadioClose: {0}", link.RadioClose());
			}

			Console.WriteLine("Shutdown: {0}", link.Shutdown());
			return 0;
		}
	}
}
