using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// An SMU held at a fixed voltage or current during the measurement, DC or pulsed.
	/// </summary>
	public class SmuIvBiasSetup : SmuIvSourceSetup
	{
		/// <summary>The source mode; Compound and Enabled mean the current source.</summary>
		public enum SetupSwitch { Disabled, V, I, Compound = I, Enabled = I }

		public SmuIvBiasSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.V;
			bias = new BiasValues();
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public BiasValues Bias
		{
			get { return bias; }
		}

		public override void SetUp()
		{
			if (Used) WriteSource(bias.Source.Value, bias.Pulsed || bias.MultiChannelPulsed, "FIX");
		}

		public override void ConfineSourceRange()
		{
			Confine(bias.Source, Volt);
			Confine(bias.Compliance, !Volt);
		}

		protected override int Switch
		{
			get { return (int)effective; }
		}

		protected override QualifiedDouble Limit
		{
			get { return bias.Compliance; }
		}

		protected override void Detach()
		{
			bias = bias.Copy();
		}

		/// <summary>The bias level (V or A), its compliance, and whether it is pulsed by the SMU pulse or by the multi-channel pulse.</summary>
		public class BiasValues
		{
			public BiasValues()
			{
				source = new QualifiedDouble(0.0);
				compliance = new QualifiedDouble(0.1);
			}

			public QualifiedDouble Source
			{
				get { return source; }
			}

			public QualifiedDouble Compliance
			{
				get { return compliance; }
			}

			public bool Pulsed
			{
				get { return pulsed; }
				set { pulsed = value; }
			}

			public bool MultiChannelPulsed
			{
				get { return multiChannelPulsed; }
				set { multiChannelPulsed = value; }
			}

			internal BiasValues Copy()
			{
				BiasValues copy = (BiasValues)MemberwiseClone();
				copy.source = new QualifiedDouble(source.Value);
				copy.compliance = new QualifiedDouble(compliance.Value);
				return copy;
			}

			private QualifiedDouble source;
			private QualifiedDouble compliance;
			private bool pulsed;
			private bool multiChannelPulsed;
		}

		private SetupSwitch effective;
		private BiasValues bias;
	}
}
