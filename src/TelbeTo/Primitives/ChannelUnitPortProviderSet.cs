using System;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Makes the port that a channel gets when standby is switched on or off. A standby port
	/// holds the channel at its bias and keeps the plain port it replaced; every other port the
	/// set returns is the plain one.
	/// </summary>
	public class ChannelUnitPortProviderSet
	{
		/// <summary>A port that sources the voltage, limited to the compliance current.</summary>
		public ChannelUnitPort CreateStandbyOn(SmuVBias bias, ChannelUnitPort port)
		{
			return new StandbyPort(Release(port), "VOLT", bias.Level, ":SENS:CURR:PROT", bias.Compliance, Math.Abs(bias.Level) > HighVoltage);
		}

		/// <summary>
		/// A port that sources the current, limited to the compliance voltage, which the output
		/// may reach.
		/// </summary>
		public ChannelUnitPort CreateStandbyOn(SmuIBias bias, ChannelUnitPort port)
		{
			return new StandbyPort(Release(port), "CURR", bias.Level, ":SENS:VOLT:PROT", bias.Compliance, Math.Abs(bias.Compliance) > HighVoltage);
		}

		/// <summary>The plain port of a standby SMU whose standby ends.</summary>
		public ChannelUnitPort CreateStandbyOff(Smu smu, ChannelUnitPort port)
		{
			return Release(port);
		}

		/// <summary>The plain port of a unit that does not stand by while others do.</summary>
		public ChannelUnitPort CreateNonStandbyOn(ChannelUnit unit, ChannelUnitPort port)
		{
			return Release(port);
		}

		/// <summary>The plain port of a unit that does not stand by once standby ends.</summary>
		public ChannelUnitPort CreateNonStandbyOff(ChannelUnit unit, ChannelUnitPort port)
		{
			return Release(port);
		}

		private static ChannelUnitPort Release(ChannelUnitPort port)
		{
			StandbyPort standby = port as StandbyPort;
			return standby != null ? standby.Plain : port;
		}

		/// <summary>
		/// Activate sets the mode, the compliance and the level and switches the output on; at
		/// rest between measurements (Idle) the channel stays at that bias; Damp, inherited,
		/// brings it to 0 V and off.
		/// </summary>
		private class StandbyPort : ChannelUnitPort
		{
			public StandbyPort(ChannelUnitPort plain, string mode, double level, string complianceHeader, double compliance, bool highVoltage)
				: base(plain.Channel)
			{
				this.plain = plain;
				this.mode = mode;
				this.level = level;
				this.complianceHeader = complianceHeader;
				this.compliance = compliance;
				this.highVoltage = highVoltage;
			}

			public ChannelUnitPort Plain
			{
				get { return plain; }
			}

			public override bool IsHighVoltage
			{
				get { return highVoltage; }
			}

			public override void Activate(IControlUnitIO cuio)
			{
				cuio.Write(new ChannelCommand(":SOUR:FUNC:MODE", mode, Channel));
				cuio.Write(new ChannelCommand(complianceHeader, ScpiCommand.Format(compliance), Channel));
				cuio.Write(new ChannelCommand(":SOUR:" + mode, ScpiCommand.Format(level), Channel));
				cuio.Write(new ChannelCommand(":OUTP", "ON", Channel));
			}

			/// <summary>Brings the channel back to its bias, which a measurement may have changed.</summary>
			public override void Idle(IControlUnitIO cuio)
			{
				Activate(cuio);
			}

			private ChannelUnitPort plain;
			private string mode;
			private double level;
			private string complianceHeader;
			private double compliance;
			private bool highVoltage;
		}

		/// <summary>Above this magnitude, in V, a channel is at a high voltage.</summary>
		private const double HighVoltage = 42.0;
	}
}
