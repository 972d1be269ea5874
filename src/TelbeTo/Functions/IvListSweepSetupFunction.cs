using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// The I/V list sweep measurement: by default SMU1 puts out a list of 0 to 1 V in steps of
	/// 0.1 V, measuring V1 and I1.
	/// </summary>
	public class IvListSweepSetupFunction : IvListSweepSetupFunctionBase
	{
		public IvListSweepSetupFunction(ISetupContext context)
			: base(context,
				new MultiChannelPortSetup(context),
				new IvListSweepSourceSetup(context),
				new MultiChannelBiasSetup(context),
				new MultiChannelIvPulseSetup(context),
				new IvListSweepMonitorSetup(context),
				new IvListSweepTimingSetup(context),
				new AdcSetup(context),
				new WaitTimeSetup(context),
				new MultiChannelSpguSetupStub(context),
				new SelectorSemiconductorRelaySetupStub(context))
		{
		}

		protected IvListSweepSetupFunction(IvListSweepSetupFunction x) : base(x)
		{
		}

		public override object Clone()
		{
			return new IvListSweepSetupFunction(this);
		}
	}
}
