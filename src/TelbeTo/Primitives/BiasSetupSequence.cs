using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The bias entries of a measurement, in the order they were added.
	/// </summary>
	public class BiasSetupSequence : IEnumerable
	{
		public BiasSetupSequence()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public SmuIvBiasSetup this[int index]
		{
			get { return (SmuIvBiasSetup)items[index]; }
		}

		public void Add(SmuIvBiasSetup bias)
		{
			if (bias == null) throw new System.ArgumentNullException("bias");
			items.Add(bias);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>A copy with copies of the entries.</summary>
		internal BiasSetupSequence Clone()
		{
			BiasSetupSequence copy = new BiasSetupSequence();
			foreach (SmuIvBiasSetup bias in items) copy.items.Add(bias.Clone());
			return copy;
		}

		private ArrayList items;
	}
}
