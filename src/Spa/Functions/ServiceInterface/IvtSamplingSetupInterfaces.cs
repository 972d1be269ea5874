namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>The sample count and interval of an I/V-t sampling.</summary>
	public interface ISmuSamplingSetup
	{
	}

	/// <summary>What an I/V-t sampling measures besides its biased SMUs.</summary>
	public interface IIvtSamplingMonitorSetup
	{
	}
}
