using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Reads the columns of one row after the other from the channels that measure them.
	/// </summary>
	public interface IChannelDataReader
	{
		/// <summary>The columns, in the order Read fills them.</summary>
		DatumDescriptorSet DatumDscrs { get; }

		/// <summary>True once a read found that the run has no more points.</summary>
		bool DataEnded { get; }

		/// <summary>
		/// Fills the next row's columns into buffer from offset on and returns their count; -1 when
		/// the run has no more points, -2 when a reader that does not wait finds the point still to
		/// come. Throws Bus.ServiceInterface.TimeoutException when the point does not come in time (ms).
		/// </summary>
		int Read(int timeout, IQualifiedDouble[] buffer, int offset);

		/// <summary>Starts again at the first point of a new run.</summary>
		void ClearDataEnded();

		DatumDescriptorSet CloneDatumDscrs();
	}
}
