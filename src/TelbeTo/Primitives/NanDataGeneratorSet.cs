/*
 * Answers reads for a descriptor set that no setup measures by writing NaN for each of its
 * columns.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Fills NaN for the selected data that no setup measures.
	/// </summary>
	public class NanDataGeneratorSet
	{
		public NanDataGeneratorSet(DatumDescriptorSet dscrs)
		{
			this.dscrs = dscrs;
		}

		public DatumDescriptorSet DatumDscrs
		{
			get { return dscrs; }
		}

		public int Read(IQualifiedDouble[] buffer, int offset)
		{
			// From offset on, e.g. 3 columns at offset 5 fill buffer[5] to buffer[7]; the caller
			// must leave that room.
			for (int i = 0; i < dscrs.Count; i++) buffer[offset + i] = new QualifiedDouble(double.NaN);
			return dscrs.Count;
		}

		public DatumDescriptorSet CloneDatumDscrs()
		{
			return dscrs.Clone();
		}

		private DatumDescriptorSet dscrs;
	}
}
