namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
	/// <summary>The sweep sources of a multi-channel I/V sweep.</summary>
	public interface IMultiChannelIvSweepSourceSetup
	{
	}

	/// <summary>What a multi-channel I/V sweep measures besides its sources.</summary>
	public interface IMultiChannelIvSweepMonitorSetup
	{
	}
}
