/*
 * Round-trips the 18K6C select criteria, the post-match criteria and the query settings through
 * Linkage. Each test sets a value, reads it into a fresh structure and compares the two field by
 * field. The Describe overloads flatten a criterion into one string, with the whole mask array as
 * hex, so two sequences of criteria compare in a single Assert.Equal.
 */
using System;
using System.Linq;
using RalveTor.Constants;
using RalveTor.Structures;
using Xunit;

namespace RalveTor.Tests
{
	public class QueryTests
	{
		/// <summary>
		/// Joins bank, offset, bit count, every mask byte, and the action target and action. A
		/// difference in any mask byte makes the strings differ, even a byte past the bits that
		/// count covers.
		/// </summary>
		static string Describe(SelectCriterion criterion)
		{
			return string.Join(" ", criterion.mask.bank, criterion.mask.offset, criterion.mask.count,
				Convert.ToHexString(criterion.mask.mask), criterion.action.target, criterion.action.action);
		}

		static string Describe(SingulationCriterion criterion)
		{
			return string.Join(" ", criterion.match, criterion.mask.offset, criterion.mask.count, Convert.ToHexString(criterion.mask.mask));
		}

		[Fact]
		public void SelectCriteriaRoundTrip()
		{
			Linkage link = Reader.Open();
			// The nested initializers set members on the mask and action objects the constructor
			// already holds rather than replacing them, so mask bytes that are not listed keep
			// their default zero.
			SelectCriterion first = new SelectCriterion
			{
				mask = { bank = MemoryBank.EPC, offset = 32, count = 16, mask = { [0] = 0x30, [1] = 0x00 } },
				action = { target = Target.S0, action = RalveTor.Constants.Action.ASLINVA_DSLINVB }
			};
			// With count 8, only byte 0 is covered by the mask bits, so setting byte 31 checks
			// that the whole mask array survives the round trip. That index only works if the
			// array holds at least 32 bytes.
			SelectCriterion second = new SelectCriterion
			{
				mask = { bank = MemoryBank.TID, offset = 0, count = 8, mask = { [0] = 0xE2, [31] = 0x7F } },
				action = { target = Target.SELECTED, action = RalveTor.Constants.Action.ASLINVA_NOTHING }
			};
			SelectCriteria criteria = new SelectCriteria { countCriteria = 2, pCriteria = new[] { first, second } };
			SelectCriteria read = new SelectCriteria();

			Assert.Equal(Result.OK, link.Set18K6CSelectCriteria(criteria, 0));
			Assert.Equal(Result.OK, link.Get18K6CSelectCriteria(read));
			Assert.Equal(2u, read.countCriteria);
			// Select(Describe) turns each criterion into a string, and Assert.Equal compares the
			// two sequences element by element, in order.
			Assert.Equal(criteria.pCriteria.Select(Describe), read.pCriteria.Select(Describe));
		}

		[Fact]
		public void PostMatchCriteriaRoundTrip()
		{
			Linkage link = Reader.Open();
			SingulationCriterion first = new SingulationCriterion { match = 1, mask = { offset = 32, count = 24, mask = { [0] = 0x12, [2] = 0x56 } } };
			// Byte 61 lies far beyond the 8 bits that count covers, so this round trip must carry
			// the full mask and not just its counted bits.
			SingulationCriterion second = new SingulationCriterion { match = 0, mask = { offset = 48, count = 8, mask = { [61] = 0xAB } } };
			SingulationCriteria criteria = new SingulationCriteria { countCriteria = 2, pCriteria = new[] { first, second } };
			SingulationCriteria read = new SingulationCriteria();

			Assert.Equal(Result.OK, link.Set18K6CPostMatchCriteria(criteria, 0));
			Assert.Equal(Result.OK, link.Get18K6CPostMatchCriteria(read));
			Assert.Equal(2u, read.countCriteria);
			Assert.Equal(criteria.pCriteria.Select(Describe), read.pCriteria.Select(Describe));
		}

		[Fact]
		public void QuerySettingsRoundTrip()
		{
			Linkage link = Reader.Open();
			TagGroup group = new TagGroup { selected = Selected.ASSERTED, session = Session.S1, target = SessionTarget.B };
			// Starts at UNKNOWN so that the later assertion shows the get call really wrote the
			// value.
			SingulationAlgorithm algorithm = SingulationAlgorithm.UNKNOWN;
			FixedQParms fixedQ = new FixedQParms { qValue = 7, retryCount = 2, toggleTarget = 1 };
			FixedQParms readFixedQ = new FixedQParms();

			Assert.Equal(Result.OK, link.Set18K6CQueryTagGroup(group));
			Assert.Equal(Result.OK, link.Set18K6CCurrentSingulationAlgorithm(SingulationAlgorithm.FIXEDQ));
			Assert.Equal(Result.OK, link.Get18K6CCurrentSingulationAlgorithm(ref algorithm));
			Assert.Equal(SingulationAlgorithm.FIXEDQ, algorithm);
			Assert.Equal(Result.OK, link.Set18K6CSingulationAlgorithmParameters(SingulationAlgorithm.FIXEDQ, fixedQ));
			Assert.Equal(Result.OK, link.Get18K6CSingulationAlgorithmParameters(SingulationAlgorithm.FIXEDQ, readFixedQ));
			Assert.Equal(new uint[] { 7, 2, 1 }, new[] { readFixedQ.qValue, readFixedQ.retryCount, readFixedQ.toggleTarget });

			// The query carries DynamicQParms even though the current algorithm was just set to
			// FIXEDQ.
			QueryParms query = new QueryParms { tagGroup = group, singulationParms = new DynamicQParms { startQValue = 5, minQValue = 2, maxQValue = 9, retryCount = 3, toggleTarget = 1 } };
			QueryParms read = new QueryParms();
			Assert.Equal(Result.OK, link.SetQueryParameters(query, 0));
			Assert.Equal(Result.OK, link.GetQueryParameters(read));
			Assert.Equal((Selected.ASSERTED, Session.S1, SessionTarget.B), (read.tagGroup.selected, read.tagGroup.session, read.tagGroup.target));
			// IsType fails unless the parameters read back are exactly DynamicQParms, so the get
			// call has to return the parameter type that was set, not only the values.
			DynamicQParms dynamicQ = Assert.IsType<DynamicQParms>(read.singulationParms);
			Assert.Equal(new uint[] { 5, 2, 9, 3, 1 }, new[] { dynamicQ.startQValue, dynamicQ.minQValue, dynamicQ.maxQValue, dynamicQ.retryCount, dynamicQ.toggleTarget });
		}
	}
}
