using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The pulse generator modules, which this analyzer lacks: the setup keeps the bias setup it
	/// follows and sends nothing.
	/// </summary>
	public class MultiChannelSpguSetupStub : Setup, IMultiChannelSpguSetup
	{
		public MultiChannelSpguSetupStub(ISetupContext context) : base(context)
		{
		}

		public void Associate(MultiChannelBiasSetup bias)
		{
			if (bias == null) throw new System.ArgumentNullException("bias");
			this.bias = bias;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override void SetUp()
		{
			// No pulse generator module: nothing to send.
		}

		private MultiChannelBiasSetup bias;
	}

	/// <summary>
	/// The selector's semiconductor relays, which this analyzer lacks: the setup sends nothing.
	/// </summary>
	public class SelectorSemiconductorRelaySetupStub : Setup, ISelectorSemiconductorRelaySetup
	{
		public SelectorSemiconductorRelaySetupStub(ISetupContext context) : base(context)
		{
		}

		public object Clone()
		{
			return new SelectorSemiconductorRelaySetupStub(Context);
		}

		public override void SetUp()
		{
			// No selector: nothing to send.
		}
	}
}
