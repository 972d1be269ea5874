using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// What the services that share the units with the standby SMUs ask of the control.
	/// </summary>
	public interface IStandbyChannelControl
	{
		IStandbyChannelDefinition Definition { get; }

		void FixUpDefinition();

		void SetUp();

		bool MandatoryStandbyOffRequired(GenericSetupException e);
	}
}
