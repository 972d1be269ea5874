using System.Collections;

namespace Agilent.B1500.ObjectModels
{
	/// <summary>
	/// The pulsed SMUs of a multi-channel measurement, in the order they were added.
	/// </summary>
	public class SmuIvPulseChannelSetupSequence : IEnumerable
	{
		public SmuIvPulseChannelSetupSequence()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public SmuIvPulseChannelSetup this[int index]
		{
			get { return (SmuIvPulseChannelSetup)items[index]; }
		}

		public void Add(SmuIvPulseChannelSetup pulse)
		{
			if (pulse == null) throw new System.ArgumentNullException("pulse");
			items.Add(pulse);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>A copy with copies of the entries.</summary>
		internal SmuIvPulseChannelSetupSequence Clone()
		{
			SmuIvPulseChannelSetupSequence copy = new SmuIvPulseChannelSetupSequence();
			foreach (SmuIvPulseChannelSetup pulse in items) copy.items.Add(pulse.Clone());
			return copy;
		}

		private ArrayList items;
	}
}
