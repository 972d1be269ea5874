using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// The I/V-t sampling measurement: by default 100 samples 1 ms apart; it needs a bias entry
	/// (Bias.Sequence) before it can run.
	/// </summary>
	public class IvtSamplingSetupFunction : IvtSamplingSetupFunctionBase
	{
		public IvtSamplingSetupFunction(ISetupContext context)
			: base(context,
				new MultiChannelPortSetup(context),
				new SmuSamplingSetup(context),
				new MultiChannelBiasSetup(context),
				new IvtSamplingMonitorSetup(context),
				new AdcSetup(context),
				new WaitTimeSetup(context),
				new MultiChannelSpguSetupStub(context),
				new SelectorSemiconductorRelaySetupStub(context))
		{
		}

		protected IvtSamplingSetupFunction(IvtSamplingSetupFunction x) : base(x)
		{
		}

		public override object Clone()
		{
			return new IvtSamplingSetupFunction(this);
		}
	}
}
