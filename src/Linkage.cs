/*
 * Wraps a native RFID driver for one session: Startup stores the driver's handle in pHandle, and
 * the other methods pass that handle to the matching Native function, either directly or through
 * one another. Simple calls forward their arguments. Calls with variable-length or nested data
 * build unmanaged buffers with Marshal, write fields at fixed byte offsets, call the driver, copy
 * any results back into the caller's objects and free the buffers. Several Get methods turn
 * exceptions from the call or its marshalling into DRIVER_MISMATCH with UNKNOWN placeholders. Each
 * method that allocates unmanaged memory turns OutOfMemoryException into OUT_OF_MEMORY.
 * RetrieveAttachedRadiosList reports radio cookies, and RadioOpen takes such a cookie.
 */
using System;
using System.Net;

using System.Runtime.InteropServices;
using RalveTor.Structures;
using RalveTor.Constants;

namespace RalveTor
{
	/// <summary>
	/// Every public method returns a Result. Only the exceptions named in a method's own catch are
	/// turned into Result values; any other exception reaches the caller.
	/// </summary>
	sealed internal class Linkage
	{
		/// <summary>
		/// The one driver handle for this instance. The field initializer gives a default handle,
		/// Startup replaces it, and every other call passes whatever value it holds at that moment.
		/// </summary>
		private RfidHandle pHandle = new RfidHandle();
		
		#region library functions
		public Result Startup([In, Out] LibraryVersion pVersion, [In] LibraryMode mode, [In] string ip,
			[In] uint port, [In] uint timeout)
		{
			Result		ret = Result.OK;

			if (null == ip || 0 == ip.Length)
			{
				return Result.INVALID_PARAMETER;
			}

			// pHandle is replaced on every Startup call, before the driver reports its result, so
			// a handle from any earlier session is no longer held by this instance.
			pHandle = new RfidHandle();

			ret = Native.RFID_Startup(out pHandle, pVersion, mode, (ulong)IPAddress.Parse(ip).Address, port, timeout);
			return ret;
		}
		/// <summary>
		/// Passes the stored handle without clearing pHandle, so calls made after Shutdown still
		/// pass the same value.
		/// </summary>
		public Result Shutdown()
		{
			return Native.RFID_Shutdown(pHandle);
		}
		#endregion

		#region radio functions
		/// <summary>
		/// Fills pRadioEnum from a driver-written buffer whose header has four fields: the caller's
		/// struct length at offset 0, the buffer size in bytes at 4 (read back as totalLength), the
		/// radio count at 8, and at 12 a pointer to an array of per-radio record pointers. The
		/// buffer grows until the driver stops answering BUFFER_TOO_SMALL. Radio fields are copied
		/// into managed objects before the buffer is freed.
		/// </summary>
		public Result RetrieveAttachedRadiosList([In,Out] RadioEnumeration pRadioEnum, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			IntPtr		pRadioInfoList;
			// 128 bytes for the first attempt; the loop below doubles it on each BUFFER_TOO_SMALL,
			// giving 256, then 512, and so on.
			const int	INITIAL_BUFFER_SIZE = 8 * 4 * 4;
			int			dwBufferSize = INITIAL_BUFFER_SIZE;

			try
			{
				//	Allocate buffer
				pBuffer = Marshal.AllocHGlobal(dwBufferSize);

				// The header is written again on every pass because ReAllocHGlobal may return a
				// different block, and the size field must match the current allocation. The loop
				// exits on any result other than BUFFER_TOO_SMALL, including errors, which then
				// skip the parsing below.
				for(;;)
				{
					//	Set buffer length and allocated buffer size
					Marshal.WriteInt32(pBuffer, 0 * 4, (int)pRadioEnum.length);
					// This second field tells the driver how many bytes it may use; after the call
					// the same slot is read as totalLength.
					Marshal.WriteInt32(pBuffer, 1 * 4, dwBufferSize);

					//	Call driver function
					ret = Native.RFID_RetrieveAttachedRadiosList(pHandle, pBuffer, flags);

					//	If buffer is too small - reallocate and try again
					if (Result.BUFFER_TOO_SMALL != ret)
						break;

					dwBufferSize *= 2;
					// If ReAllocHGlobal throws OutOfMemoryException, the assignment does not
					// happen and pBuffer still holds the old block, which the free below releases.
					pBuffer = Marshal.ReAllocHGlobal(pBuffer, dwBufferSize);
				}

				// Only OK leads to parsing; with any other result pRadioEnum keeps its previous
				// contents.
				if (Result.OK == ret)
				{
					//	Read major structure members
					pRadioEnum.totalLength = (uint)Marshal.ReadInt32(pBuffer, 4);
					pRadioEnum.countRadios = (uint)Marshal.ReadInt32(pBuffer, 8);
					// A count of 0 yields an empty radioInfo array, and the loop below does not
					// run.
					pRadioEnum.radioInfo = new RadioInformation[pRadioEnum.countRadios];

					//	Pointer to the list of radio information pointers
					pRadioInfoList = Marshal.ReadIntPtr((IntPtr)(pBuffer.ToInt64() + 12));

					//	Read radios information
					for (int index = 0; index < pRadioEnum.countRadios; ++index)
					{
						// Record pointers are IntPtr.Size apart, so in a 64-bit process radio 2's
						// pointer sits at pRadioInfoList + 16. Each record holds 32-bit fields:
						// length at 0, driver version major, minor and patch at 4, 8 and 12, and
						// the cookie at 16.
						IntPtr pRadioInfo = Marshal.ReadIntPtr((IntPtr)(pRadioInfoList.ToInt64() + IntPtr.Size * index));

						pRadioEnum.radioInfo[index] = new RadioInformation();
						pRadioEnum.radioInfo[index].length = (uint)Marshal.ReadInt32(pRadioInfo, 0);
						pRadioEnum.radioInfo[index].driverVersion.major = (uint)Marshal.ReadInt32(pRadioInfo, 4);
						pRadioEnum.radioInfo[index].driverVersion.minor = (uint)Marshal.ReadInt32(pRadioInfo, 8);
						pRadioEnum.radioInfo[index].driverVersion.patch = (uint)Marshal.ReadInt32(pRadioInfo, 12);
						pRadioEnum.radioInfo[index].cookie = (uint)Marshal.ReadInt32(pRadioInfo, 16);
					}
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			//	Free allocated memory
			if (IntPtr.Zero != pBuffer)
			{
				// Every value needed from the driver's memory has been copied into pRadioEnum by
				// this point, so freeing here leaves nothing in it pointing at the buffer.
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// cookie selects which radio to open, for example a value copied from
		/// RetrieveAttachedRadiosList.
		/// </summary>
		public Result RadioOpen([In] uint cookie, [In] MacMode mode)
		{
			return Native.RFID_RadioOpen(this.pHandle, cookie, mode);
		}
		public Result RadioClose()
		{
			return Native.RFID_RadioClose(this.pHandle);
		}
		public Result MacWriteRegister([In] ushort param, [In] uint val)
		{
			return Native.RFID_MacWriteRegister(this.pHandle, param, val);
		}

		public Result MacReadRegister([In] ushort param, [In, Out] ref uint val)
		{
			return Native.RFID_MacReadRegister(this.pHandle, param, ref val);
		}

		public Result RadioSetOperationMode([In] RadioOperationMode mode)
		{
			return Native.RFID_RadioSetOperationMode(this.pHandle, mode);
		}

		/// <summary>
		/// Any exception from the call or from marshalling the returned value becomes
		/// DRIVER_MISMATCH. mode is set to UNKNOWN, so the caller does not get back the value it
		/// passed in.
		/// </summary>
		public Result RadioGetOperationMode([In, Out] ref RadioOperationMode mode)
		{
			try
			{
				return Native.RFID_RadioGetOperationMode(this.pHandle, ref mode);
			}
			catch
			{
				mode = RadioOperationMode.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		public Result RadioSetPowerState([In] RadioPowerState state)
		{
			return Native.RFID_RadioSetPowerState(this.pHandle, state);
		}

		/// <summary>
		/// Same mapping as RadioGetOperationMode: any exception sets state to UNKNOWN and returns
		/// DRIVER_MISMATCH.
		/// </summary>
		public Result RadioGetPowerState([In, Out] ref RadioPowerState state)
		{
			try
			{
				return Native.RFID_RadioGetPowerState(this.pHandle, ref state);
			}
			catch
			{
				state = RadioPowerState.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		public Result RadioSetCurrentLinkProfile([In] uint profile)
		{
			return Native.RFID_RadioSetCurrentLinkProfile(this.pHandle, profile);
		}

		public Result RadioGetCurrentLinkProfile([In, Out] ref uint profile)
		{
			return Native.RFID_RadioGetCurrentLinkProfile(this.pHandle, ref profile);
		}

		/// <summary>
		/// Allocates profileInfo.length bytes and writes that length at offset 0 as the capacity
		/// the driver may fill, so the caller must set length to cover every field read below
		/// before calling. On OK, fields are read at fixed offsets: enabled at 4, the 64-bit
		/// profileId at 8, profileVersion at 16, protocol at 20, denseReaderMode and the five RSSI
		/// fields at 24 through 44, and the protocol-specific config from 48.
		/// </summary>
		public Result RadioGetLinkProfile([In] uint profile, [In, Out] RadioLinkProfile profileInfo)
		{
			Result			ret = Result.OK;
			IntPtr			pBuffer = IntPtr.Zero;

			try
			{
				//	Allocate buffer for link profile
				int	dwBufferSize = (int)profileInfo.length;
				pBuffer = Marshal.AllocHGlobal(dwBufferSize);

				//	Write length of allocated buffer
				Marshal.WriteInt32(pBuffer, 0 * 4, (int)profileInfo.length);

				//	Call driver function
				ret = Native.RFID_RadioGetLinkProfile(this.pHandle, profile, pBuffer);

				if (Result.OK == ret)
				{
					// offset starts at 4 to step past the length field. Each read is followed by
					// an advance of that field's width, so reordering the reads means moving their
					// advances with them.
					int offset = 4;

					//	Read basic structure members
					profileInfo.enabled = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.profileId = (ulong)Marshal.ReadInt64(pBuffer, offset);
					offset += 8;

					profileInfo.profileVersion = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					// If reading or converting the protocol throws, the protocol becomes UNKNOWN
					// and the result DRIVER_MISMATCH. The remaining fields are still read, and the
					// config step below then takes the non-GEN2 branch.
					try
					{
						profileInfo.profileProtocol = (RadioProtocol)Marshal.ReadInt32(pBuffer, offset);
					}
					catch
					{
						profileInfo.profileProtocol = RadioProtocol.UNKNOWN;
						ret = Result.DRIVER_MISMATCH;
					}
					offset += 4;

					profileInfo.denseReaderMode = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.widebandRssiSamples = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.narrowbandRssiSamples = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.realtimeRssiEnabled = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.realtimeWidebandRssiSamples = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					profileInfo.realtimeNarrowbandRssiSamples = (uint)Marshal.ReadInt32(pBuffer, offset);
					offset += 4;

					//	Read profile configuration
					if (RadioProtocol.GEN2 == profileInfo.profileProtocol)
					{
						// Only GEN2 profiles copy their config from offset 48 into a
						// RadioLinkProfileConfig. If that copy throws, its four enum fields are
						// set to UNKNOWN and DRIVER_MISMATCH is returned, while the fields already
						// read above keep their values.
						RadioLinkProfileConfig	linkConfig = new RadioLinkProfileConfig();

						try
						{
							Marshal.PtrToStructure((IntPtr)(pBuffer.ToInt64() + offset), linkConfig);
						}
						catch
						{
							linkConfig.modulationType = ModulationType.UNKNOWN;
							linkConfig.data01Difference = DataDifference.UNKNOWN;
							linkConfig.divideRatio = DivideRatio.UNKNOWN;
							linkConfig.millerNumber = MillerNumber.UNKNOWN;
							ret = Result.DRIVER_MISMATCH;
						}
						profileInfo.profileConfig = linkConfig;
					}
					else
					{
						// Both branches assign profileConfig, so after OK a profile never keeps
						// the config object from an earlier call.
						profileInfo.profileConfig = new ProfileConfig();
					}
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			//	Free allocated memory
			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		public Result RadioWriteLinkProfileRegister([In] uint profile, [In] ushort address, [In] ushort value)
		{
			return Native.RFID_RadioWriteLinkProfileRegister(this.pHandle, profile, address, value);
		}

		public Result RadioReadLinkProfileRegister([In] uint profile, [In] ushort address, [In, Out] ref ushort value)
		{
			return Native.RFID_RadioReadLinkProfileRegister(this.pHandle, profile, address, ref value);
		}

		public Result RadioTurnCarrierWaveOn()
		{
			return Native.RFID_RadioTurnCarrierWaveOn(this.pHandle);
		}

		public Result RadioTurnCarrierWaveOff()
		{
			return Native.RFID_RadioTurnCarrierWaveOff(this.pHandle);
		}

		/// <summary>
		/// Any exception returns DRIVER_MISMATCH and marks status.state UNKNOWN; the other status
		/// fields keep whatever they held.
		/// </summary>
		public Result AntennaPortGetStatus([In] uint port, [In, Out] AntennaPortStatus status)
		{
			try
			{
				return Native.RFID_AntennaPortGetStatus(this.pHandle, port, status);
			}
			catch
			{
				status.state = AntennaPortState.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		public Result AntennaPortSetState([In] uint port, [In] AntennaPortState state)
		{
			return Native.RFID_AntennaPortSetState(this.pHandle, port, state);
		}

		public Result AntennaPortSetConfiguration([In] uint port, [In] AntennaPortConfig config)
		{
			return Native.RFID_AntennaPortSetConfiguration(this.pHandle, port, config);
		}

		public Result AntennaPortGetConfiguration([In] uint port, [In, Out] AntennaPortConfig config)
		{
			return Native.RFID_AntennaPortGetConfiguration(this.pHandle, port, config);
		}

		/// <summary>
		/// Builds one contiguous block: the criteria count at offset 0, then at offset 4 a pointer
		/// to the array that follows inline at 4 + IntPtr.Size. Each criterion is its mask
		/// immediately followed by its action. With two criteria in a 64-bit process the block is
		/// 12 + 2*sizeCtrt bytes, and criterion 1 starts at 12 + sizeCtrt.
		/// </summary>
		public Result Set18K6CSelectCriteria(
			[In] SelectCriteria pCriteria,
			[In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;

			// countCriteria may be lower than the array length, in which case only the first
			// countCriteria entries are sent. A higher count is rejected before any allocation. A
			// count of 0 sends a header-only block, and the loop does not run.
			if (pCriteria.countCriteria > pCriteria.pCriteria.Length)
			{
				return Result.INVALID_PARAMETER;
			}

			try
			{
				int offset = 0;
				int sizeMask = Marshal.SizeOf(typeof(SelectMask));
				int sizeActn = Marshal.SizeOf(typeof(SelectAction));
				int sizeCtrt = sizeMask + sizeActn;
				// Both strides come from Marshal.SizeOf of the types, so each record is exactly as
				// long as what StructureToPtr writes for its mask and action.
				pBuffer = Marshal.AllocHGlobal(4 + IntPtr.Size + sizeCtrt*(int)pCriteria.countCriteria);

				Marshal.WriteInt32(pBuffer, 0 * 4, (int)pCriteria.countCriteria);
				// The driver follows this pointer to find the array, so it is set from the block's
				// actual address once the allocation is done.
				Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

				offset = 4 + IntPtr.Size;

				for (int ctrt_index = 0; ctrt_index < pCriteria.countCriteria; ++ctrt_index)
				{
					IntPtr ctrt_ptr = (IntPtr)(pBuffer.ToInt64() + offset + sizeCtrt*ctrt_index);
					// fDeleteOld is false because the target memory is freshly allocated and holds
					// no earlier structure to release.
					Marshal.StructureToPtr(pCriteria.pCriteria[ctrt_index].mask, ctrt_ptr, false);
					Marshal.StructureToPtr(pCriteria.pCriteria[ctrt_index].action, (IntPtr)((Int64)ctrt_ptr + sizeMask), false);
				}

				ret = Native.RFID_18K6CSetSelectCriteria(pHandle, pBuffer, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Asks the driver with room for one criterion and grows once to the count the driver
		/// reports when that is too small. It then copies each criterion back into a fresh
		/// SelectCriterion array that replaces pCriteria.pCriteria.
		/// </summary>
		public Result Get18K6CSelectCriteria(
			[In, Out] SelectCriteria pCriteria)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int sizeMask = Marshal.SizeOf(typeof(SelectMask));
			int sizeActn = Marshal.SizeOf(typeof(SelectAction));
			int sizeCtrt = sizeMask + sizeActn;

			int dwMaxCountCriteria = 1;

			try
			{
				pBuffer = Marshal.AllocHGlobal(4 + IntPtr.Size + sizeCtrt*dwMaxCountCriteria);

				Marshal.WriteInt32(pBuffer, 0 * 4, dwMaxCountCriteria);
				Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

				ret = Native.RFID_18K6CGetSelectCriteria(pHandle, pBuffer);

				if (Result.BUFFER_TOO_SMALL == ret)
				{
					// The count at offset 0 is read as the number of criteria needed; for 3
					// criteria the new size is 4 + IntPtr.Size + 3*sizeCtrt bytes.
					dwMaxCountCriteria = Marshal.ReadInt32(pBuffer, 0 * 4);
					// The retry does not rebuild the count, so it relies on the driver leaving the
					// count at the required size; ReAllocHGlobal may move the block, so the inline
					// pointer is written again.
					pBuffer = Marshal.ReAllocHGlobal(pBuffer, 4 + IntPtr.Size + sizeCtrt*dwMaxCountCriteria);
					Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

					// There is a single retry: if this call still fails, its result is returned
					// and nothing is parsed.
					ret = Native.RFID_18K6CGetSelectCriteria(pHandle, pBuffer);
				}

				int offset = 0;

				if (Result.OK == ret)
				{
					// On OK the count is taken from offset 0 again, so pCriteria.countCriteria
					// reflects what the driver wrote rather than what was allocated.
					pCriteria.countCriteria = (uint)Marshal.ReadInt32(pBuffer, offset);
					pCriteria.pCriteria = new SelectCriterion[pCriteria.countCriteria];
					offset = 4 + IntPtr.Size;

					for (int ctrt_index = 0; ctrt_index < pCriteria.countCriteria; ++ctrt_index)
					{
						IntPtr	ctrt_ptr = (IntPtr)(pBuffer.ToInt64() + offset + sizeCtrt*ctrt_index);
						pCriteria.pCriteria[ctrt_index] = new SelectCriterion();
						// A criterion whose mask or action cannot be copied gets UNKNOWN
						// placeholders and sets DRIVER_MISMATCH. The loop goes on, so later
						// criteria are still filled.
						try
						{
							Marshal.PtrToStructure(ctrt_ptr, pCriteria.pCriteria[ctrt_index].mask);
						}
						catch
						{
							pCriteria.pCriteria[ctrt_index].mask.bank = MemoryBank.UNKNOWN;
							ret = Result.DRIVER_MISMATCH;
						}
						try
						{
							Marshal.PtrToStructure((IntPtr)((Int64)ctrt_ptr + sizeMask), pCriteria.pCriteria[ctrt_index].action);
						}
						catch
						{
							pCriteria.pCriteria[ctrt_index].action.target = Target.UNKNOWN;
							pCriteria.pCriteria[ctrt_index].action.action = RalveTor.Constants.Action.UNKNOWN;
							ret = Result.DRIVER_MISMATCH;
						}
					}
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Uses the same block layout as Set18K6CSelectCriteria, except that each record is a
		/// 32-bit match value followed by the mask, giving a stride of 4 + sizeMask. For example,
		/// two criteria in a 64-bit process need 12 + 2*(4 + sizeMask) bytes.
		/// </summary>
		public Result Set18K6CPostMatchCriteria(
			[In] SingulationCriteria pCriteria,
			[In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;

			// Same rule as in Set18K6CSelectCriteria: a count above the array length is rejected,
			// and a lower count sends only the leading entries.
			if (pCriteria.countCriteria > pCriteria.pCriteria.Length)
			{
				return Result.INVALID_PARAMETER;
			}

			try
			{
				int offset = 0;
				int sizeMask = Marshal.SizeOf(typeof(SingulationMask));
				int sizeCtrt = 4 + sizeMask;
				pBuffer = Marshal.AllocHGlobal(4 + IntPtr.Size + sizeCtrt*(int)pCriteria.countCriteria);

				Marshal.WriteInt32(pBuffer, 0 * 4, (int)pCriteria.countCriteria);
				Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

				offset = 4 + IntPtr.Size;

				for (int ctrt_index = 0; ctrt_index < pCriteria.countCriteria; ++ctrt_index)
				{
					IntPtr ctrt_ptr = (IntPtr)(pBuffer.ToInt64() + offset + sizeCtrt*ctrt_index);
					Marshal.WriteInt32(ctrt_ptr, (int)pCriteria.pCriteria[ctrt_index].match);
					Marshal.StructureToPtr(pCriteria.pCriteria[ctrt_index].mask, (IntPtr)(ctrt_ptr.ToInt64() + 4), false);
				}

				ret = Native.RFID_18K6CSetPostMatchCriteria(pHandle, pBuffer, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Follows the same one-then-grow protocol as Get18K6CSelectCriteria. Each record's match
		/// value is read at its start and its mask 4 bytes later.
		/// </summary>
		public Result Get18K6CPostMatchCriteria(
			[In, Out] SingulationCriteria pCriteria)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			// This stride is a constant, while Set18K6CPostMatchCriteria computes its own from
			// Marshal.SizeOf. A change to SingulationMask's marshalled size would make the two
			// strides differ.
			int sizeCtrt = 4 + 70; // 4 for pCriteria->pCriteria[ctrt_index].match and 70 for pCriteria->pCriteria[ctrt_index].mask

			int dwMaxCountCriteria = 1;
			
			try
			{
				pBuffer = Marshal.AllocHGlobal(4 + IntPtr.Size + sizeCtrt*dwMaxCountCriteria);

				Marshal.WriteInt32(pBuffer, 0 * 4, dwMaxCountCriteria);
				Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

				ret = Native.RFID_18K6CGetPostMatchCriteria(pHandle, pBuffer);

				if (Result.BUFFER_TOO_SMALL == ret)
				{
					dwMaxCountCriteria = Marshal.ReadInt32(pBuffer, 0 * 4);
					pBuffer = Marshal.ReAllocHGlobal(pBuffer, 4 + IntPtr.Size + sizeCtrt*dwMaxCountCriteria);
					Marshal.WriteIntPtr(pBuffer, 4, (IntPtr)(pBuffer.ToInt64() + 4 + IntPtr.Size));

					ret = Native.RFID_18K6CGetPostMatchCriteria(pHandle, pBuffer);
				}

				int offset = 0;

				if (Result.OK == ret)
				{
					pCriteria.countCriteria = (uint)Marshal.ReadInt32(pBuffer, offset);
					pCriteria.pCriteria = new SingulationCriterion[pCriteria.countCriteria];
					offset = 4 + IntPtr.Size;

					for (int ctrt_index = 0; ctrt_index < pCriteria.countCriteria; ++ctrt_index)
					{
						IntPtr	ctrt_ptr = (IntPtr)(pBuffer.ToInt64() + offset + sizeCtrt*ctrt_index);

						pCriteria.pCriteria[ctrt_index] = new SingulationCriterion();
						
						pCriteria.pCriteria[ctrt_index].match = (uint)Marshal.ReadInt32(ctrt_ptr, 0);

						// Unlike the select criteria, this copy has no catch of its own, so any
						// exception here other than OutOfMemoryException reaches the caller.
						Marshal.PtrToStructure((IntPtr)(ctrt_ptr.ToInt64() + 4), pCriteria.pCriteria[ctrt_index].mask);
					
					}
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		public Result Set18K6CQueryTagGroup([In] TagGroup group)
		{
			return Native.RFID_18K6CSetQueryTagGroup(this.pHandle, group);
		}

		/// <summary>
		/// Any exception maps to DRIVER_MISMATCH, with the group's selected, session and target
		/// fields set to UNKNOWN.
		/// </summary>
		public Result Get18K6CQueryTagGroup([In, Out] TagGroup pGroup)
		{
			try
			{
				return Native.RFID_18K6CGetQueryTagGroup(this.pHandle, pGroup);
			}
			catch
			{
				pGroup.selected = Selected.UNKNOWN;
				pGroup.session = Session.UNKNOWN;
				pGroup.target = SessionTarget.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		public Result Set18K6CCurrentSingulationAlgorithm([In] SingulationAlgorithm algorithm)
		{
			return Native.RFID_18K6CSetCurrentSingulationAlgorithm(this.pHandle, algorithm);
		}

		/// <summary>
		/// Same mapping as the other Get wrappers: algorithm becomes UNKNOWN and DRIVER_MISMATCH is
		/// returned.
		/// </summary>
		public Result Get18K6CCurrentSingulationAlgorithm([In, Out] ref SingulationAlgorithm algorithm)
		{
			try
			{
				return Native.RFID_18K6CGetCurrentSingulationAlgorithm(this.pHandle, ref algorithm);
			}
			catch
			{
				algorithm = SingulationAlgorithm.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		/// <summary>
		/// Marshal.SizeOf(object) measures the runtime type of parms, so a FixedQParms and a
		/// DynamicQParms each get a block of their own size. Nothing here checks that algorithm
		/// matches that type; SetQueryParameters derives the algorithm from the type before
		/// calling.
		/// </summary>
		public Result Set18K6CSingulationAlgorithmParameters([In] SingulationAlgorithm algorithm, [In] SingulationAlgorithmParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;
			
			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(parms));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CSetSingulationAlgorithmParameters(this.pHandle, algorithm, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}
		
		/// <summary>
		/// Rejects a null parms or an UNKNOWN algorithm. For FIXEDQ and DYNAMICQ it also rejects a
		/// parms object that is not exactly FixedQParms or DynamicQParms respectively. parms is
		/// copied into the block before the call so its input fields reach the driver, and on OK
		/// the driver's values are copied back into the same object.
		/// </summary>
		public Result Get18K6CSingulationAlgorithmParameters([In] SingulationAlgorithm algorithm, [In, Out] SingulationAlgorithmParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			// For example, FIXEDQ with a DynamicQParms instance, or with a subclass of
			// FixedQParms, returns INVALID_PARAMETER because GetType compares exact types.
			// Algorithm values other than these three pass with any parms type.
			if (null == parms || SingulationAlgorithm.UNKNOWN == algorithm ||
				((SingulationAlgorithm.FIXEDQ == algorithm) && (parms.GetType() != typeof(FixedQParms))) ||
				((SingulationAlgorithm.DYNAMICQ == algorithm) && (parms.GetType() != typeof(DynamicQParms))))
			{
				return Result.INVALID_PARAMETER;
			}

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(parms));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CGetSingulationAlgorithmParameters(this.pHandle, algorithm, pParms);

				if (Result.OK == ret)
				{
					Marshal.PtrToStructure(pParms, parms);
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Applies the tag group, then the algorithm chosen from the parameter type, then that
		/// algorithm's parameters, stopping at the first failure. Steps that already succeeded are
		/// not rolled back.
		/// </summary>
		public Result SetQueryParameters([In] QueryParms parms, [In] int flags)
		{
			Result		ret = Result.OK;

			ret = Set18K6CQueryTagGroup(parms.tagGroup);
			if (Result.OK != ret)
				return ret;

			SingulationAlgorithm algorithm = SingulationAlgorithm.UNKNOWN;
			// The exact runtime type decides: FixedQParms selects FIXEDQ and DynamicQParms selects
			// DYNAMICQ. Any other type, including a subclass of either, returns INVALID_PARAMETER
			// after the tag group has already been set.
			if (parms.singulationParms.GetType() == typeof(FixedQParms))
			{
				algorithm = SingulationAlgorithm.FIXEDQ;
			}
			else
			{
				if (parms.singulationParms.GetType() == typeof(DynamicQParms))
					algorithm = SingulationAlgorithm.DYNAMICQ;
				else
					return (Result.INVALID_PARAMETER);
			}

			ret = Set18K6CCurrentSingulationAlgorithm(algorithm);
			if (Result.OK != ret)
				return ret;

			ret = Set18K6CSingulationAlgorithmParameters(algorithm, parms.singulationParms);
			
			return ret;
		}
		
		/// <summary>
		/// Reads the tag group, the current algorithm and its parameters in that order, stopping at
		/// the first failure. A missing tagGroup is created so the driver has an object to fill.
		/// Once the algorithm is known, singulationParms is replaced by a new object of the
		/// matching type.
		/// </summary>
		public Result GetQueryParameters([In, Out] QueryParms parms)
		{
			Result ret = Result.OK;

			if (null == parms.tagGroup)
			{
				parms.tagGroup = new TagGroup();
			}

			ret = Get18K6CQueryTagGroup(parms.tagGroup);

			if (Result.OK != ret)
				return ret;

			SingulationAlgorithm algorithm = SingulationAlgorithm.UNKNOWN;
			ret = Get18K6CCurrentSingulationAlgorithm(ref algorithm);

			if (Result.OK != ret)
				return ret;

			// Only FIXEDQ and DYNAMICQ have a parameter type here; any other reported algorithm
			// returns DRIVER_MISMATCH and leaves singulationParms as it was.
			switch (algorithm)
			{
				case SingulationAlgorithm.FIXEDQ:
					parms.singulationParms = new FixedQParms();
					break;

				case SingulationAlgorithm.DYNAMICQ:
					parms.singulationParms = new DynamicQParms();
					break;

				default:
					return Result.DRIVER_MISMATCH;
			}

			// Passing a fresh object of the matching type satisfies the exact-type checks in
			// Get18K6CSingulationAlgorithmParameters.
			ret = Get18K6CSingulationAlgorithmParameters(algorithm, parms.singulationParms);
			return ret;
		}

		/// <summary>
		/// Allocates parms.length bytes rather than the marshalled size, copies parms into them and
		/// passes the block to the driver. StructureToPtr writes Marshal.SizeOf(parms) bytes, so
		/// length must be at least that. The block is freed when the call returns, and nothing is
		/// copied back into parms. The tag operation methods that follow, through Tag18K6CEASAlarm,
		/// use the same pattern with their own parameter types.
		/// </summary>
		public Result Tag18K6CInventory([In] InventoryParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagInventory(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CRead([In] ReadParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagRead(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CWrite([In] WriteParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagWrite(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CBlockWrite([In] BlockWriteParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagBlockWrite(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CBlockErase([In] BlockEraseParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagBlockErase(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CPermaLock([In] PermalockParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagPermaLock(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CKill([In] KillParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagKill(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CLock([In] LockParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagLock(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// ReadProtect and ResetReadProtect take the same ReadProtectParms type and differ only in
		/// the driver function they call.
		/// </summary>
		public Result Tag18K6CReadProtect([In] ReadProtectParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadProtect(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CResetReadProtect([In] ReadProtectParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagResetReadProtect(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// EASConfig and EASAlarm likewise share EASParms and the same buffer handling, differing
		/// only in the driver function.
		/// </summary>
		public Result Tag18K6CEASConfig([In] EASParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagEASConfig(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CEASAlarm([In] EASParms parms, [In] uint flags)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal((int)parms.length);
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagEASAlarm(this.pHandle, pParms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result RadioCancelOperation([In] uint flags)
		{
			return Native.RFID_RadioCancelOperation(this.pHandle, flags);
		}

		public Result RadioAbortOperation([In] uint flags)
		{
			return Native.RFID_RadioAbortOperation(this.pHandle, flags);
		}

		public Result RadioSetResponseDataMode([In] ResponseType responseType, [In] ResponseMode responseMode)
		{
			return Native.RFID_RadioSetResponseDataMode(this.pHandle, responseType, responseMode);
		}

		/// <summary>
		/// Any exception returns DRIVER_MISMATCH, with responseMode set to UNKNOWN.
		/// </summary>
		public Result RadioGetResponseDataMode([In] ResponseType responseType, [In] ref ResponseMode responseMode)
		{
			try
			{
				return Native.RFID_RadioGetResponseDataMode(this.pHandle, responseType, ref responseMode);
			}
			catch
			{
				responseType = ResponseType.UNKNOWN;
				responseMode = ResponseMode.UNKNOWN;
				return Result.DRIVER_MISMATCH;
			}
		}

		/// <summary>
		/// Packs countBlocks records back to back with no padding: address and length as 32-bit
		/// values, the caller's pData pointer, then flags, so each record is 12 + IntPtr.Size
		/// bytes. In a 64-bit process three blocks take 3*20 = 60 bytes, and block 1 starts at 20.
		/// Only the record array is freed afterwards. The data each pData points to belongs to the
		/// caller and must stay valid until the call returns.
		/// </summary>
		public Result MacUpdateNonvolatileMemory(
			[In] uint countBlocks,
			[In] NonVolatileMemoryBlock[] pBlocks,
			[In] FwUpdateFlags flags)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;

			// A count above the array length is rejected; a lower count sends only the leading
			// blocks.
			if (countBlocks > pBlocks.Length)
			{
				return Result.INVALID_PARAMETER;
			}

			try
			{
				pBuffer = Marshal.AllocHGlobal((int)(countBlocks*(3*4 + IntPtr.Size)));

				int offset = 0;

				for (int index = 0; index < countBlocks; ++index)
				{
					Marshal.WriteInt32(pBuffer, offset, (int)pBlocks[index].address);
					offset += 4;

					Marshal.WriteInt32(pBuffer, offset, (int)pBlocks[index].length);
					offset += 4;

					Marshal.WriteIntPtr(pBuffer, offset, pBlocks[index].pData);
					offset += IntPtr.Size;

					Marshal.WriteInt32(pBuffer, offset, (int)pBlocks[index].flags);
					offset += 4;
				}

				ret = Native.RFID_MacUpdateNonvolatileMemory(this.pHandle, countBlocks, pBuffer, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		public Result MacGetVersion([In, Out] MacVersion pVersion)
		{
			return Native.RFID_MacGetVersion(this.pHandle, pVersion);
		}

		/// <summary>
		/// fixed pins data so the driver can write up to count values straight into the managed
		/// array. A count above data.Length is rejected first, so the driver is never given a count
		/// larger than the array.
		/// </summary>
		unsafe public Result MacReadOemData([In] uint address, [In] uint count, [In] uint[] data)
		{
			Result		ret = Result.OK;
			if (count > data.Length)
			{
				return Result.INVALID_PARAMETER;
			}

			try
			{
				fixed (uint* pData = data)
				{
					ret = Native.RFID_MacReadOemData(this.pHandle, address, count, pData);
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}		

			return ret;
		}

		/// <summary>
		/// Reads one value by pinning the caller's variable and passing a count of 1, so the result
		/// lands in data directly.
		/// </summary>
		unsafe public Result MacReadOemData([In] uint address, [In, Out] ref uint data)
		{
			Result		ret = Result.OK;
			try
			{
				fixed (uint* pData = &data)
				{
					ret = Native.RFID_MacReadOemData(this.pHandle, address, 1, pData);
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}		

			return ret;
		}

		/// <summary>
		/// Pins data for the duration of the call so the driver reads the values from the array
		/// itself.
		/// </summary>
		unsafe public Result MacWriteOemData([In] uint address, [In] uint count, [In] uint[] data)
		{
			Result		ret = Result.OK;

			try
			{
				fixed (uint* pData = data)
				{
					ret = Native.RFID_MacWriteOemData(this.pHandle, address, count, pData);
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}
			
			return ret;
		}

		/// <summary>
		/// Wraps the single value in a one-element array and uses the count-based overload.
		/// </summary>
		public Result MacWriteOemData([In] uint address, [In] uint data)
		{
			return this.MacWriteOemData(address, 1, new uint[] { data });
		}

		public Result MacReset([In] MacResetType resetType)
		{
			return Native.RFID_MacReset(this.pHandle, resetType);
		}

		public Result MacClearError()
		{
			return Native.RFID_MacClearError(this.pHandle);
		}

		public Result MacBypassWriteRegister([In] ushort address, [In] ushort value)
		{
			return Native.RFID_MacBypassWriteRegister(this.pHandle, address, value);
		}

		public Result MacBypassReadRegister([In] ushort address, [In] ref ushort value)
		{
			return Native.RFID_MacBypassReadRegister(this.pHandle, address, ref value);
		}

		public Result MacSetRegion([In] MacRegion region, [In] IntPtr regionConfig)
		{
			return Native.RFID_MacSetRegion(this.pHandle, region, IntPtr.Zero);
		}

		public Result MacGetRegion([In] ref MacRegion region, [In] IntPtr regionConfig)
		{
			return Native.RFID_MacGetRegion(this.pHandle, ref region, IntPtr.Zero);
		}
		#endregion

		#region Gpio
		public Result RadioSetGpioPinsConfiguration([In] uint mask, [In] uint configuration)
		{
			return Native.RFID_RadioSetGpioPinsConfiguration(this.pHandle, mask, configuration);
		}

		public Result RadioGetGpioPinsConfiguration([In] ref uint configuration)
		{
			return Native.RFID_RadioGetGpioPinsConfiguration(this.pHandle,ref configuration);
		}

		public Result RadioReadGpioPins([In] uint mask, [In] ref uint value)
		{
			return Native.RFID_RadioReadGpioPins(this.pHandle, mask, ref value);
		}

		public Result RadioWriteGpioPins([In] uint mask, [In] uint value)
		{
			return Native.RFID_RadioWriteGpioPins(this.pHandle, mask, value);
		}
		#endregion

		/// <summary>
		/// mac is handed to the driver as given, so the caller chooses its length.
		/// </summary>
		public Result GetMACAddress([In, Out] byte[] mac)
		{
			return Native.RFID_GetMACAddress(this.pHandle, mac);
		}

		/// <summary>
		/// Builds the block by hand: parms.Length at 0, accessPassword at 4, retryCount at 8, then
		/// offset and count as 16-bit values at 12 and 14, with the EPC words copied inline from
		/// 16. The allocation uses parms.Length, so it must cover the 16-byte header plus two bytes
		/// per EPC word; for example, 6 words need 28 bytes.
		/// </summary>
		public Result Tag18K6CWriteEPC(
			[In] TagWriteEpcParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;

			int dataOffset = 0;

			try
			{
				// A null parms or a zero count returns before any allocation, so there is nothing
				// to free on that path.
				if(null == parms || 0 == parms.count)
					return Result.INVALID_PARAMETER;

				pBuffer = Marshal.AllocHGlobal((int)parms.Length);

				Marshal.WriteInt32(pBuffer, dataOffset, (int)parms.Length);
				dataOffset += 4;

				Marshal.WriteInt32(pBuffer, dataOffset, (int)parms.accessPassword);
				dataOffset += 4;

				Marshal.WriteInt32(pBuffer, dataOffset, (int)parms.retryCount);
				dataOffset += 4;

				Marshal.WriteInt16(pBuffer, dataOffset, (short)parms.offset);
				dataOffset += 2;

				Marshal.WriteInt16(pBuffer, dataOffset, (short)parms.count);
				dataOffset += 2;

				// Marshal.Copy's last argument counts short elements, not bytes, so
				// epc.GetLength() words occupy twice that many bytes after the header.
				Marshal.Copy(parms.epc.ToShorts(), 0, (IntPtr)((Int64)pBuffer + dataOffset), parms.epc.GetLength());

				ret = Native.RFID_18K6CTagWriteEPC(this.pHandle, pBuffer);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Copies parms into a block of its marshalled size and hands it to the driver; nothing is
		/// read back.
		/// </summary>
		public Result Tag18K6CWritePC(
			[In] TagWritePcParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(parms));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagWritePC(this.pHandle, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Works like Tag18K6CWritePC with TagWritePwdParms. Tag18K6CWriteKillPwd below sizes its
		/// block from the type rather than the object, which gives the same size when parms is
		/// exactly that type.
		/// </summary>
		public Result Tag18K6CWriteAccPwd(
			[In] TagWritePwdParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(parms));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagWriteAccPwd(this.pHandle, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CWriteKillPwd(
			[In] TagWritePwdParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagWritePwdParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagWriteKillPwd(this.pHandle, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Uses the header of Tag18K6CWriteEPC, but at offset 16 it stores a pointer to a second
		/// block holding the user words instead of copying them inline. pData must be non-null and
		/// hold exactly count words, and count must not be 0; for example, count 4 gives an 8-byte
		/// data block.
		/// </summary>
		public Result Tag18K6CWriteUser(
			[In] TagWriteUserParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;
			IntPtr		pUserDataBuffer = IntPtr.Zero;

			try
			{
				if(null == parms || null == parms.pData || parms.pData.Length != parms.count || 0 == parms.count)
					return Result.INVALID_PARAMETER;
				
				pBuffer = Marshal.AllocHGlobal((int)parms.Length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.Length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.accessPassword);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.retryCount);
				offset += 4;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.offset);
				offset += 2;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.count);
				offset += 2;

				// Each word takes two bytes and is written below as a 16-bit value, in order from
				// offset 0.
				pUserDataBuffer = Marshal.AllocHGlobal(parms.pData.Length*2);
				Marshal.WriteIntPtr(pBuffer, offset, pUserDataBuffer);
				offset += IntPtr.Size;

				int index;

				for(index=0; index<parms.count; index++)
					Marshal.WriteInt16(pUserDataBuffer, index*2, (short)parms.pData[index]);

				ret = Native.RFID_18K6CTagWriteUser(this.pHandle, pBuffer);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			// The data block is allocated only after the header block, so freeing it inside this
			// branch releases every allocation the method made.
			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
				if (IntPtr.Zero != pUserDataBuffer)
				{
					Marshal.FreeHGlobal(pUserDataBuffer);
				}				
			}

			return ret;
		}

		/// <summary>
		/// Copies parms in, lets the driver fill the block and, on OK, copies it back into the same
		/// object, so parms carries the driver's results afterwards. On failure parms is left as
		/// passed. A null parms or a zero count is rejected first.
		/// </summary>
		public Result Tag18K6CReadEPC(
			[In] TagReadEpcParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms || 0 == parms.count)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagReadEpcParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadEPC(this.pHandle, pParms);

				if(ret == Result.OK)
					Marshal.PtrToStructure(pParms, parms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}
			
			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}
			
			return ret;
		}

		/// <summary>
		/// Same in-and-out copy as Tag18K6CReadEPC, using the TagReadTidParms layout.
		/// </summary>
		public Result Tag18K6CReadTID(
			[In] TagReadTidParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms || 0 == parms.count)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagReadTidParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadTID(this.pHandle, pParms);

				if(ret == Result.OK)
					Marshal.PtrToStructure(pParms, parms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Same in-and-out copy as Tag18K6CReadEPC, with only a null check before the call.
		/// </summary>
		public Result Tag18K6CReadPC(
			[In] TagReadPcParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagReadPcParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadPC(this.pHandle, pParms);

				if(ret == Result.OK)
					Marshal.PtrToStructure(pParms, parms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}
			
			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}
			
			return ret;
		}

		/// <summary>
		/// Same in-and-out copy using TagReadPwdParms; Tag18K6CReadKillPwd below differs only in
		/// the driver function it calls.
		/// </summary>
		public Result Tag18K6CReadAccPwd(
			[In] TagReadPwdParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagReadPwdParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadAccPwd(this.pHandle, pParms);

				if(ret == Result.OK)
					Marshal.PtrToStructure(pParms, parms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		public Result Tag18K6CReadKillPwd(
			[In] TagReadPwdParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagReadPwdParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagReadKillPwd(this.pHandle, pParms);

				if(ret == Result.OK)
					Marshal.PtrToStructure(pParms, parms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Uses the header of Tag18K6CWriteUser, with a pointer at 16 to an empty block of count
		/// 16-bit words that the driver fills. On OK those words are copied into a new S_DATA that
		/// replaces parms.pData; for example, count 3 allocates 6 bytes and copies 3 shorts.
		/// </summary>
		public Result Tag18K6CReadUser(
			[In] TagReadUserParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;
			IntPtr userDataBuffer = IntPtr.Zero;

			try
			{
				if(null == parms || 0 == parms.count)
					return Result.INVALID_PARAMETER;
				
				pBuffer = Marshal.AllocHGlobal((int)parms.length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.accessPassword);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.retryCount);
				offset += 4;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.offset);
				offset += 2;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.count);
				offset += 2;

				userDataBuffer = Marshal.AllocHGlobal(parms.count*2);
				Marshal.WriteIntPtr(pBuffer, offset, userDataBuffer);
				offset += IntPtr.Size;

				ret = Native.RFID_18K6CTagReadUser(this.pHandle, pBuffer);

				if(ret == Result.OK)
				{
					short[] dataArray = new short[parms.count];

					// Marshal.Copy reads count two-byte elements, matching the block size
					// allocated above.
					Marshal.Copy(userDataBuffer, dataArray, 0, parms.count);

					parms.pData = new S_DATA(dataArray);
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
				if (IntPtr.Zero != userDataBuffer)
				{
					Marshal.FreeHGlobal(userDataBuffer);
				}
			}

			return ret;
		}

		/// <summary>
		/// Copies TagLockParms into a block of its marshalled size for the driver; nothing is read
		/// back.
		/// </summary>
		public Result Tag18K6CRawLock(
			[In] TagLockParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagLockParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagRawLock(this.pHandle, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Builds the header by hand: length at 0, accessPassword at 4, setPermalock as 1 or 0 at
		/// 8, retryCount at 12, flags at 16, then count and offset as 16-bit values at 20 and 22.
		/// At 24 it stores a pointer to a separate block of count 16-bit mask words. Unlike the
		/// read and write user layouts, count comes before offset here.
		/// </summary>
		public Result Tag18K6CBlockLock(
			[In] TagBlockPermalockParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;
			IntPtr maskBuffer = IntPtr.Zero;

			try
			{
				pBuffer = Marshal.AllocHGlobal((int)parms.length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.accessPassword);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, parms.setPermalock ? 1 : 0);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.retryCount);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.flags);
				offset += 4;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.count);
				offset += 2;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.offset);
				offset += 2;

				maskBuffer = Marshal.AllocHGlobal(parms.count*2);
				Marshal.WriteIntPtr(pBuffer, offset, maskBuffer);
				offset += IntPtr.Size;

				// With setPermalock true the mask is sent to the tag, and count must not exceed
				// mask.Length; with false the block is left for the driver to fill and is read
				// back after the call.
				if(null != parms.mask && parms.setPermalock == true)
					for(int index=0; index<parms.count; index++)
						Marshal.WriteInt16(maskBuffer, index*2, (short)parms.mask[index]);

				ret = Native.RFID_18K6CTagBlockPermalock(this.pHandle, pBuffer);

				// When setPermalock is false, the driver's words are copied out only after an OK
				// result; on any other result parms.mask keeps its old value.
				if(ret == Result.OK && parms.setPermalock == false)
				{
					short[] dataArray = new short[parms.count];

					Marshal.Copy(maskBuffer, dataArray, 0, parms.count);
					
					// The clone of the short array is cast to ushort[], which the runtime permits
					// between arrays of same-sized integer types, so each word's bits are kept
					// unchanged.
					parms.mask = (ushort[])dataArray.Clone();
				}
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			// The mask block is freed first, and only inside this branch, because it is allocated
			// after the header block.
			if (IntPtr.Zero != pBuffer)
			{
				if(IntPtr.Zero != maskBuffer)
					Marshal.FreeHGlobal(maskBuffer);

				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Copies TagKillParms into a block of its marshalled size; nothing is read back.
		/// </summary>
		public Result Tag18K6CRawKill(
			[In] TagKillParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pParms = IntPtr.Zero;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				//	Prepare parameters for calling native functions
				pParms = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TagKillParms)));
				Marshal.StructureToPtr(parms, pParms, false);

				ret = Native.RFID_18K6CTagRawKill(this.pHandle, pParms);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pParms)
			{
				Marshal.FreeHGlobal(pParms);
			}

			return ret;
		}

		/// <summary>
		/// Builds a header with length at 0, flags at 4, tagStopCount as a 16-bit value at 8 and
		/// the callback's function pointer at 10, packed with no padding.
		/// GetFunctionPointerForDelegate does not keep the delegate alive, so parms.pCallback must
		/// stay referenced for as long as the driver may call it.
		/// </summary>
		public Result Tag18K6CSearchAny(
			[In] InternalTagInventoryParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				pBuffer = Marshal.AllocHGlobal((int)parms.length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.flags);
				offset += 4;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.tagStopCount);
				offset += 2;

				Marshal.WriteIntPtr(pBuffer, offset, Marshal.GetFunctionPointerForDelegate(parms.pCallback));

				ret = Native.RFID_18K6CTagSearchAny(this.pHandle, pBuffer);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// The header holds length at 0, avgRssi as 1 or 0 at 4 and the callback pointer at 8. The
		/// delegate lifetime rule from Tag18K6CSearchAny applies here too.
		/// </summary>
		public Result Tag18K6CSearchOne(
			[In] InternalTagSearchOneParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				pBuffer = Marshal.AllocHGlobal((int)parms.length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (parms.avgRssi == true) ? 1 : 0);
				offset += 4;

				Marshal.WriteIntPtr(pBuffer, offset, Marshal.GetFunctionPointerForDelegate(parms.pCallback));

				ret = Native.RFID_18K6CTagSearchOne(this.pHandle, pBuffer);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// Uses the same header layout and delegate lifetime rule as Tag18K6CSearchAny.
		/// </summary>
		public Result Tag18K6CRanging(
			[In] InternalTagRangingParms parms)
		{
			Result		ret = Result.OK;
			IntPtr		pBuffer = IntPtr.Zero;
			int offset = 0;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				pBuffer = Marshal.AllocHGlobal((int)parms.length);

				Marshal.WriteInt32(pBuffer, offset, (int)parms.length);
				offset += 4;

				Marshal.WriteInt32(pBuffer, offset, (int)parms.flags);
				offset += 4;

				Marshal.WriteInt16(pBuffer, offset, (short)parms.tagStopCount);
				offset += 2;

				Marshal.WriteIntPtr(pBuffer, offset, Marshal.GetFunctionPointerForDelegate(parms.pCallback));

				ret = Native.RFID_18K6CTagRanging(this.pHandle, pBuffer);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			if (IntPtr.Zero != pBuffer)
			{
				Marshal.FreeHGlobal(pBuffer);
			}

			return ret;
		}

		/// <summary>
		/// No buffer is built here: parms goes to the driver function as an object, and its
		/// marshalling is left to the Native declaration. Only a null parms is rejected.
		/// </summary>
		public Result Tag18K6CCustCmdReadProtect(
			[In] InternalCustCmdTagReadProtectParms parms, [In] uint flags)
		{
			Result ret = Result.OK;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				ret = Native.RFID_18K6CCustTagReadProtect(pHandle, parms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			return ret;
		}

		public Result Tag18K6CCustCmdResetReadProtect(
			[In] InternalCustCmdTagReadProtectParms parms, [In] uint flags)
		{
			Result ret = Result.OK;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				ret = Native.RFID_18K6CCustTagResetReadProtect(pHandle, parms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			return ret;
		}

		/// <summary>
		/// The EAS custom commands follow the same direct-pass pattern as
		/// Tag18K6CCustCmdReadProtect, using InternalCustCmdEASParms.
		/// </summary>
		public Result Tag18K6CCustCmdEASConfig(
			[In] InternalCustCmdEASParms parms, [In] uint flags)
		{
			Result ret = Result.OK;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				ret = Native.RFID_18K6CCustTagEASConfig(pHandle, parms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			return ret;
		}

		public Result Tag18K6CCustCmdEASAlarm(
			[In] InternalCustCmdEASParms parms, [In] uint flags)
		{
			Result ret = Result.OK;

			try
			{
				if(null == parms)
					return Result.INVALID_PARAMETER;

				ret = Native.RFID_18K6CCustTagEASAlarm(pHandle, parms, flags);
			}
			catch (System.OutOfMemoryException)
			{
				ret = Result.OUT_OF_MEMORY;
			}

			return ret;
		}
	}
}
