using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
	/// <summary>
	/// A standby definition lists one SMU more than once.
	/// </summary>
	public class DuplicateStandbyChannelAssignmentException : SetupException
	{
		public DuplicateStandbyChannelAssignmentException(string unit)
			: base(unit + " is assigned to standby more than once.")
		{
		}
	}
}
