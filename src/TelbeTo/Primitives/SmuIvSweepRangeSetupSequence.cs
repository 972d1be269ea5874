using System;
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMUs that sweep together in a multi-channel sweep, in the order they were added.
	/// </summary>
	public class SmuIvSweepRangeSetupSequence : IEnumerable
	{
		internal SmuIvSweepRangeSetupSequence(MultiChannelPrimaryIvSweepSetup owner)
		{
			this.owner = owner;
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public SmuIvSweepRangeSetup this[int index]
		{
			get { return (SmuIvSweepRangeSetup)items[index]; }
		}

		/// <summary>Adds the range; it then sweeps in the owner's points.</summary>
		public void Add(SmuIvSweepRangeSetup range)
		{
			if (range == null) throw new ArgumentNullException("range");
			range.Primary = owner;
			items.Add(range);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>A copy with copies of the ranges, owned by owner.</summary>
		internal SmuIvSweepRangeSetupSequence Clone(MultiChannelPrimaryIvSweepSetup owner)
		{
			SmuIvSweepRangeSetupSequence copy = new SmuIvSweepRangeSetupSequence(owner);
			foreach (SmuIvSweepRangeSetup range in items) copy.Add((SmuIvSweepRangeSetup)range.Clone());
			return copy;
		}

		private MultiChannelPrimaryIvSweepSetup owner;
		private ArrayList items;
	}
}
