using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The current compliance (A) of each channel that sources a voltage in a measurement.
	/// </summary>
	public class CurrentComplianceTable
	{
		public CurrentComplianceTable()
		{
			table = new Hashtable();
		}

		/// <summary>NaN for a channel without a voltage source.</summary>
		public double this[Channel channel]
		{
			get { return table.ContainsKey(channel) ? (double)table[channel] : double.NaN; }
			set { table[channel] = value; }
		}

		private Hashtable table;
	}
}
