using Agilent.B1500.Instrumentation.Models.TelbeTo.Functions;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// The ordered list of standby assignments, one per SMU.
	/// </summary>
	public interface IStandbyChannelDefinition
	{
		int Count { get; }

		IStandbyChannelAssignment this[int index] { get; }

		StandbyChannelAssignment Add();

		void Remove(IStandbyChannelAssignment item);

		int Move(IStandbyChannelAssignment item, int step);

		void Verify();
	}
}
