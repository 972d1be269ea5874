using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// The multi-channel I/V sweep measurement: the SMUs of the primary sweep sweep together; by
	/// default SMU1 sweeps 0 to 1 V in 11 points, measuring V1 and I1.
	/// </summary>
	public class MultiChannelIvSweepSetupFunction : MultiChannelIvSweepSetupFunctionBase
	{
		public MultiChannelIvSweepSetupFunction(ISetupContext context)
			: base(context,
				new MultiChannelPortSetup(context),
				new MultiChannelIvSweepSourceSetup(context),
				new MultiChannelBiasSetup(context),
				new MultiChannelIvPulseSetup(context),
				new MultiChannelIvSweepMonitorSetup(context),
				new IvSweepTimingSetup(context),
				new AdcSetup(context),
				new WaitTimeSetup(context),
				new MultiChannelSpguSetupStub(context),
				new SelectorSemiconductorRelaySetupStub(context))
		{
		}

		protected MultiChannelIvSweepSetupFunction(MultiChannelIvSweepSetupFunction x) : base(x)
		{
		}

		public override object Clone()
		{
			return new MultiChannelIvSweepSetupFunction(this);
		}
	}
}
