namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// One entry of a standby definition: an SMU and the bias it stands by at.
	/// </summary>
	public interface IStandbyChannelAssignment
	{
	}
}
