using System;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	/// <summary>
	/// One SMU of a standby definition, whether it stands by, and its bias: with Mode V, Bias
	/// in V and Compliance the current limit in A; with Mode I, Bias in A and Compliance the
	/// voltage limit in V. The public settable properties are what the definition saves; the
	/// queries are set by the control that owns the definition.
	/// </summary>
	public class StandbyChannelAssignment : IStandbyChannelAssignment
	{
		public enum OpMode
		{
			V,
			I
		}

		/// <summary>The SMUs the unit may be chosen from.</summary>
		public delegate SmuDescriptorSet UnitCandidatesQuery(SmuDescriptor unit);

		/// <summary>The configured SMU that the unit names, or null.</summary>
		public delegate Smu ChannelUnitQuery(SmuDescriptor unit);

		/// <summary>Whether the SMU can be held at a bias.</summary>
		public delegate bool StandbyAvailabilityQuery(Smu smu);

		public StandbyChannelAssignment()
		{
			unit = null;
			standby = false;
			mode = OpMode.V;
			bias = 0.0;
			compliance = DefaultCompliance;
		}

		public SmuDescriptor Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		public bool Standby
		{
			get { return standby; }
			set { standby = value; }
		}

		public OpMode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		public double Bias
		{
			get { return bias; }
			set { bias = value; }
		}

		public double Compliance
		{
			get { return compliance; }
			set { compliance = value; }
		}

		/// <summary>False until a control has set the queries, and for an SMU not configured.</summary>
		public bool CanStandby
		{
			get { return availabilityQuery != null && availabilityQuery(GetSmu()); }
		}

		/// <summary>The configured SMU of the unit, or null when the configuration has none.</summary>
		public Smu GetSmu()
		{
			if (channelUnitQuery == null)
			{
				throw new InvalidOperationException("The assignment of " + unit + " belongs to no standby control.");
			}

			return channelUnitQuery(unit);
		}

		public SmuVBias GetVBiasIntrinsic()
		{
			return new SmuVBias(bias, compliance);
		}

		public SmuIBias GetIBiasIntrinsic()
		{
			return new SmuIBias(bias, compliance);
		}

		/// <summary>
		/// The unit must be named and be one of its candidates.
		/// </summary>
		public void Verify()
		{
			if (unit == null)
			{
				throw new SetupException("A standby assignment names no SMU.");
			}

			if (unitCandidatesQuery != null && unitCandidatesQuery(unit).IndexOf(unit) < 0)
			{
				throw new SetupException(unit + " is not an SMU of the configuration.");
			}
		}

		public void SetUnitCandidatesQuery(UnitCandidatesQuery query)
		{
			unitCandidatesQuery = query;
		}

		public void SetChannelUnitQuery(ChannelUnitQuery query)
		{
			channelUnitQuery = query;
		}

		public void SetStandbyAvailabilityQuery(StandbyAvailabilityQuery query)
		{
			availabilityQuery = query;
		}

		/// <summary>Default compliance: 0.1 A for the default 0 V bias.</summary>
		private const double DefaultCompliance = 0.1;

		private SmuDescriptor unit;
		private bool standby;
		private OpMode mode;
		private double bias;
		private double compliance;
		private UnitCandidatesQuery unitCandidatesQuery;
		private ChannelUnitQuery channelUnitQuery;
		private StandbyAvailabilityQuery availabilityQuery;
	}
}
