using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Details
{
	/// <summary>
	/// An SMU of a list sweep: at point j it puts out the j-th value of its list (V or A), DC or
	/// pulsed; after its last value it stays there.
	/// </summary>
	public class SmuIvListSweepSetup : SmuIvSourceSetup
	{
		/// <summary>The source mode; Compound means the current source.</summary>
		public enum SetupSwitch { Disabled, V, I, Compound = I }

		/// <summary>A voltage source whose list holds the one value 0.</summary>
		public SmuIvListSweepSetup(ISetupContext context, SmuDescriptor unit) : base(context, unit)
		{
			effective = SetupSwitch.V;
			sweep = new ListValues();
		}

		public SetupSwitch Effective
		{
			get { return effective; }
			set { effective = value; }
		}

		public ListValues Sweep
		{
			get { return sweep; }
		}

		/// <summary>Sets the source up in LIST mode at its first value; SetupException when the list is empty.</summary>
		public override void SetUp()
		{
			if (!Used) return;
			if (sweep.Sources.Depth < 1) throw new SetupException(Unit + " has no list values");
			WriteSource(sweep.Sources[0][0], sweep.PulseSourced, "LIST");
			WriteList(sweep.Sources[0]);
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
			sweep = sweep.Copy();
		}

		/// <summary>The list (Sources, row 0), its compliance and whether the output is pulsed.</summary>
		public class ListValues
		{
			public ListValues()
			{
				sources = new ListSweepSourceTable(1);
				compliance = new QualifiedDouble(0.1);
			}

			public ListSweepSourceTable Sources
			{
				get { return sources; }
			}

			public QualifiedDouble Compliance
			{
				get { return compliance; }
			}

			public bool PulseSourced
			{
				get { return pulseSourced; }
				set { pulseSourced = value; }
			}

			internal ListValues Copy()
			{
				ListValues copy = (ListValues)MemberwiseClone();
				copy.sources = sources.Copy();
				copy.compliance = new QualifiedDouble(compliance.Value);
				return copy;
			}

			private ListSweepSourceTable sources;
			private QualifiedDouble compliance;
			private bool pulseSourced;
		}

		private SetupSwitch effective;
		private ListValues sweep;
	}
}
