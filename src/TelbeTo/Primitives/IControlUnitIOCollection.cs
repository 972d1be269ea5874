using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The I/O channels to all frames of a system; index 0 is the first frame.
	/// </summary>
	public interface IControlUnitIOCollection : IEnumerable
	{
		int Count { get; }

		IControlUnitIO this[int index] { get; }

		void OpenAllQueues();

		void CloseAllQueues();

		void FlushAllQueues();

		/// <summary>Empties the error queue of every unit.</summary>
		void ClearAllErrors();

		void ClearAllBuffers();
	}
}
