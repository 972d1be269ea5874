using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// An SMU that a measurement sources from: its unit, its source mode and its data columns,
	/// "V{n}" and "I{n}" for the SMU of slot n.
	/// </summary>
	public abstract class SmuIvSourceSetup : Setup
	{
		protected SmuIvSourceSetup(ISetupContext context, SmuDescriptor unit) : base(context)
		{
			this.unit = unit;
		}

		public SmuDescriptor Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		/// <summary>The unit's channel; SetupException when the context has no such SMU.</summary>
		public Channel Channel
		{
			get
			{
				Smu smu = MapInCtxt(unit);
				if (smu == null) throw new SetupException(unit + " is not configured");
				return smu.Channel;
			}
		}

		/// <summary>False when the entry's SetupSwitch is Disabled.</summary>
		public bool Used
		{
			get { return Switch != 0; }
		}

		public object Clone()
		{
			SmuIvSourceSetup copy = (SmuIvSourceSetup)MemberwiseClone();
			copy.unit = new SmuDescriptor(unit.Name);
			copy.Detach();
			return copy;
		}

		public void CollectData(DatumDescriptorSet data)
		{
			if (!Used) return;
			foreach (string quantity in new string[] { "V", "I" })
			{
				DatumDescriptor datum = new DatumDescriptor(quantity + unit.Name.Substring(3));
				if (data.IndexOf(datum) < 0) data.Add(datum);
			}
		}

		/// <summary>Offers the entry's columns to the reader.</summary>
		public void SelectData(ChannelDataReader reader)
		{
			if (!Used) return;
			reader.Offer("V" + unit.Name.Substring(3), Channel, 'V');
			reader.Offer("I" + unit.Name.Substring(3), Channel, 'I');
		}

		public void CollectCurrentCompliance(CurrentComplianceTable table)
		{
			if (Switch == 1) table[Channel] = Math.Abs(Limit.Value);
		}

		/// <summary>Brings the source values and the compliance within the unit's output range.</summary>
		public abstract void ConfineSourceRange();

		public void ApplyTriggerCount(int count)
		{
			WriteTo(Channel, ":TRIG:COUN", count.ToString());
		}

		/// <summary>Sets the DC level of the source.</summary>
		internal void WriteLevel(double level)
		{
			WriteTo(Channel, ":SOUR:" + Quantity, ScpiCommand.Format(level));
		}

		/// <summary>0 when not used, 1 for a voltage source, 2 for a current source: SetupSwitch's order.</summary>
		protected abstract int Switch { get; }

		/// <summary>The compliance: a current for a voltage source, a voltage for a current source.</summary>
		protected abstract QualifiedDouble Limit { get; }

		/// <summary>Gives a fresh copy its own settings instead of its original's.</summary>
		protected abstract void Detach();

		protected bool Volt
		{
			get { return Switch == 1; }
		}

		/// <summary>Clamps the value to the unit's limit for the quantity; nothing for an unknown unit.</summary>
		protected void Confine(QualifiedDouble value, bool voltage)
		{
			Smu smu = MapInCtxt(unit);
			if (smu == null) return;
			double max = smu.Model == "HPSMU" ? (voltage ? 200.0 : 1.0) : (voltage ? 100.0 : 0.1);
			value.Value = Math.Max(-max, Math.Min(max, value.Value));
		}

		/// <summary>Writes the source function, shape, mode (FIX, SWE, LIST), level and compliance, and switches the output on.</summary>
		protected void WriteSource(double level, bool pulsed, string mode)
		{
			Channel channel = Channel;
			WriteTo(channel, ":SOUR:FUNC:MODE", Quantity);
			WriteTo(channel, ":SOUR:FUNC:SHAP", pulsed ? "PULS" : "DC");
			WriteTo(channel, ":SOUR:" + Quantity + ":MODE", mode);
			WriteLevel(level);
			WriteTo(channel, Volt ? ":SENS:CURR:PROT" : ":SENS:VOLT:PROT", ScpiCommand.Format(Math.Abs(Limit.Value)));
			WriteTo(channel, ":OUTP", "ON");
		}

		/// <summary>Writes a linear sweep of points from start to stop, one point per trigger.</summary>
		protected void WriteSweep(double start, double stop, int points, bool pulsed)
		{
			WriteSource(start, pulsed, "SWE");
			Channel channel = Channel;
			WriteTo(channel, ":SOUR:" + Quantity + ":STAR", ScpiCommand.Format(start));
			WriteTo(channel, ":SOUR:" + Quantity + ":STOP", ScpiCommand.Format(stop));
			WriteTo(channel, ":SOUR:" + Quantity + ":POIN", points.ToString());
			ApplyTriggerCount(points);
		}

		/// <summary>Writes the values that a source in LIST mode puts out, one per point.</summary>
		protected void WriteList(double[] values)
		{
			string[] texts = Array.ConvertAll(values, delegate (double value) { return ScpiCommand.Format(value); });
			WriteTo(Channel, ":SOUR:LIST:" + Quantity, string.Join(",", texts));
		}

		/// <summary>Clamps each value to the unit's limit for the quantity; nothing for an unknown unit.</summary>
		protected void Confine(double[] values, bool voltage)
		{
			QualifiedDouble value = new QualifiedDouble(0.0);
			for (int j = 0; j < values.Length; j++)
			{
				value.Value = values[j];
				Confine(value, voltage);
				values[j] = value.Value;
			}
		}

		private string Quantity
		{
			get { return Volt ? "VOLT" : "CURR"; }
		}

		private SmuDescriptor unit;
	}
}
