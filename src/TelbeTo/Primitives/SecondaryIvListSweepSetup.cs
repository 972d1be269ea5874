using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The SMU that takes the next value of its list before each list sweep; its list is in Sweep.
	/// </summary>
	public class SecondaryIvListSweepSetup : SmuIvSourceSetup
	{
		/// <summary>The source mode; Compound means the current source.</summary>
		public enum SetupSwitch { Disabled, V, I, Compound = I }

		public SecondaryIvListSweepSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.Disabled;
			sweep = new SmuSecondaryListSweepSetup(this);
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public SmuSecondaryListSweepSetup Sweep
		{
			get { return sweep; }
		}

		/// <summary>Sets the source up at its first value; SetupException when the list is empty.</summary>
		public override void SetUp()
		{
			if (!Used) return;
			if (sweep.Count < 1) throw new SetupException(Unit + " has no list values");
			WriteSource(sweep.Sources[0][0], sweep.Pulsed, "FIX");
		}

		public override void ConfineSourceRange()
		{
			Confine(sweep.Sources[0], Volt);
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
		private SmuSecondaryListSweepSetup sweep;
	}
}
