using System;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions.ServiceInterface
{
	/// <summary>
	/// One frame diagnosis: what it tests, whether it runs, and its last result.
	/// </summary>
	public interface IMainFrameDiagnosisItem
	{
		bool Enabled { get; set; }

		IDescriptor Target { get; }

		IDescriptor Result { get; }

		event EventHandler Updated;

		void Clear();
	}
}
