using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// The I/V sweep measurement: by default SMU1 sweeps 0 to 1 V in 11 points, measuring V1 and I1.
	/// </summary>
	public class IvSweepSetupFunction : IvSweepSetupFunctionBase
	{
		public IvSweepSetupFunction(ISetupContext context)
			: base(context,
				new MultiChannelPortSetup(context),
				new IvSweepSourceSetup(context),
				new MultiChannelBiasSetup(context),
				new SmuIvPulseSetup(context),
				new IvSweepMonitorSetup(context),
				new IvSweepTimingSetup(context),
				new AdcSetup(context),
				new WaitTimeSetup(context),
				new MultiChannelSpguSetupStub(context),
				new SelectorSemiconductorRelaySetupStub(context))
		{
		}

		protected IvSweepSetupFunction(IvSweepSetupFunction x) : base(x)
		{
		}

		public override object Clone()
		{
			return new IvSweepSetupFunction(this);
		}
	}
}
