namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>The sweep sources of an I/V sweep.</summary>
	public interface IIvSweepSourceSetup
	{
	}

	/// <summary>What an I/V sweep measures besides its sources.</summary>
	public interface IIvSweepMonitorSetup
	{
	}

	/// <summary>The pulse of a pulsed I/V sweep.</summary>
	public interface ISmuIvPulseSetup
	{
	}
}
