using System.Collections;

namespace Agilent.B1500.Details
{
	/// <summary>
	/// The SMUs of a list sweep, in the order they were added; they step through their lists together.
	/// </summary>
	public class SmuIvListSweepSetupSequence : IEnumerable
	{
		public SmuIvListSweepSetupSequence()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public SmuIvListSweepSetup this[int index]
		{
			get { return (SmuIvListSweepSetup)items[index]; }
		}

		public void Add(SmuIvListSweepSetup sweep)
		{
			if (sweep == null) throw new System.ArgumentNullException("sweep");
			items.Add(sweep);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>A copy with copies of the entries.</summary>
		internal SmuIvListSweepSetupSequence Clone()
		{
			SmuIvListSweepSetupSequence copy = new SmuIvListSweepSetupSequence();
			foreach (SmuIvListSweepSetup sweep in items) copy.items.Add(sweep.Clone());
			return copy;
		}

		private ArrayList items;
	}
}
