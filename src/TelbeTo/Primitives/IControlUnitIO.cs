using System;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The I/O channel to one control unit (frame).
	/// </summary>
	public interface IControlUnitIO
	{
		/// <summary>Raised when the unit reports an error.</summary>
		event EventHandler ErrorOccurred;

		/// <summary>Throws when the unit can no longer be reached.</summary>
		void AssertOnline();

		/// <summary>Discards replies that arrived and were not read.</summary>
		void ClearBuffer();

		void Write(ScpiCommand command);

		/// <summary>Reads one reply; throws Bus.ServiceInterface.TimeoutException after timeout ms.</summary>
		string ReadAsString(int timeout);

		string[] ReadCsvAsStringArray();

		string[] ReadCsvAsStringArray(int timeout);

		string QueryAsString(ScpiCommand query, int timeout);

		/// <summary>Buffers the following writes until FlushQueue, CloseQueue or a read.</summary>
		void OpenQueue();

		void FlushQueue();

		void CloseQueue();

		/// <summary>Drops the buffered writes.</summary>
		void ResetQueue();

		/// <summary>Waits up to span for the unit to issue a reply; true when one is there.</summary>
		bool WaitForIssue(TimeSpan span);
	}
}
