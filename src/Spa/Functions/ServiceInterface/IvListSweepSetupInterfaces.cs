namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>The list sources of an I/V list sweep.</summary>
	public interface IIvListSweepSourceSetup
	{
	}

	/// <summary>What an I/V list sweep measures besides its sources.</summary>
	public interface IIvListSweepMonitorSetup
	{
	}

	/// <summary>The point timing of an I/V list sweep.</summary>
	public interface IIvListSweepTimingSetup
	{
	}
}
