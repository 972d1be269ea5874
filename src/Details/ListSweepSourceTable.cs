using System;

namespace Agilent.B1500.Details
{
	/// <summary>
	/// The values of a list source: row 0 holds them in the order they are put out, one per point;
	/// Depth is their count.
	/// </summary>
	public class ListSweepSourceTable
	{
		public ListSweepSourceTable(int depth)
		{
			rows = new double[][] { new double[depth] };
		}

		/// <summary>The count of values; a larger depth adds zeros, a smaller one drops the last values.</summary>
		public int Depth
		{
			get { return rows[0].Length; }
			set
			{
				if (value < 0) throw new ArgumentOutOfRangeException("value");
				for (int k = 0; k < rows.Length; k++) Array.Resize(ref rows[k], value);
			}
		}

		/// <summary>Row k of the values; set a value by its index in the row.</summary>
		public double[] this[int k]
		{
			get { return rows[k]; }
		}

		internal ListSweepSourceTable Copy()
		{
			ListSweepSourceTable copy = (ListSweepSourceTable)MemberwiseClone();
			copy.rows = new double[rows.Length][];
			for (int k = 0; k < rows.Length; k++) copy.rows[k] = (double[])rows[k].Clone();
			return copy;
		}

		private double[][] rows;
	}
}
