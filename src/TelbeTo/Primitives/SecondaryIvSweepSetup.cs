using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMU that steps once per primary sweep; its steps are in Sweep.
	/// </summary>
	public class SecondaryIvSweepSetup : SmuIvSourceSetup
	{
		/// <summary>The source mode; Enabled means the current source.</summary>
		public enum SetupSwitch { Disabled, V, I, Enabled = I }

		public SecondaryIvSweepSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.Disabled;
			sweep = new SmuSecondarySweepSetup(this);
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public SmuSecondarySweepSetup Sweep
		{
			get { return sweep; }
		}

		/// <summary>Sets the source up at its first step.</summary>
		public override void SetUp()
		{
			if (Used) WriteSource(sweep.Start.Value, sweep.Pulsed || sweep.MultiChannelPulsed, "FIX");
		}

		public override void ConfineSourceRange()
		{
			Confine(sweep.Start, Volt);
			Confine(sweep.Stop, Volt);
			Confine(sweep.Compliance, !Volt);
		}

		protected override int Switch
		{
			get { return (int)effective; }
		}

		protected override QualifiedDouble Limit
		{
			get { return sweep.Compliance; }
		}

		protected override void Detach()
		{
			sweep = sweep.Copy(this);
		}

		private SetupSwitch effective;
		private SmuSecondarySweepSetup sweep;
	}
}
