using System;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// A trigger line between the frames did not carry a level; AdapterNumber is the terminal.
	/// </summary>
	public class TriggerAdapterDiagFailedException : Exception
	{
		public TriggerAdapterDiagFailedException(int adapterNumber, string message)
			: base("Trigger adapter " + adapterNumber + ": " + message)
		{
			this.adapterNumber = adapterNumber;
		}

		public int AdapterNumber
		{
			get { return adapterNumber; }
		}

		private int adapterNumber;
	}
}
