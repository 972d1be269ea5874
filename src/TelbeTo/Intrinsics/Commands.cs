using System;
using System.Globalization;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics
{
	/// <summary>
	/// One SCPI command or query as the control unit receives it, without the line end.
	/// </summary>
	public abstract class ScpiCommand
	{
		public abstract string Text { get; }

		public override string ToString()
		{
			return Text;
		}

		/// <summary>
		/// Formats a number the way the control unit reads it, e.g. 0.001 as "0.001".
		/// </summary>
		public static string Format(double value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A command with a fixed text.
	/// </summary>
	public class FixedCommand : ScpiCommand
	{
		public FixedCommand(string text)
		{
			this.text = text;
		}

		public override string Text
		{
			get { return text; }
		}

		private string text;
	}

	/// <summary>
	/// A command for one channel: the header, its parameters if any, then the channel list, e.g.
	/// ":SOUR:VOLT 1.5,(@2)".
	/// </summary>
	public class ChannelCommand : ScpiCommand
	{
		public ChannelCommand(string header, string parameters)
		{
			this.header = header;
			this.parameters = parameters;
		}

		public ChannelCommand(string header, string parameters, Channel channel) : this(header, parameters)
		{
			this.channel = channel;
		}

		public Channel Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		public override string Text
		{
			get
			{
				string list = "(@" + channel.Number + ")";
				return header + " " + (parameters.Length == 0 ? list : parameters + "," + list);
			}
		}

		private string header;
		private string parameters;
		private Channel channel;
	}

	public class IdnQ : FixedCommand
	{
		public IdnQ() : base("*IDN?") { }
	}

	public class OptQ : FixedCommand
	{
		public OptQ() : base("*OPT?") { }
	}

	public class OpcQ : FixedCommand
	{
		public OpcQ() : base("*OPC?") { }
	}

	public class Cls : FixedCommand
	{
		public Cls() : base("*CLS") { }
	}

	public class StbQ : FixedCommand
	{
		public StbQ() : base("*STB?") { }
	}

	public class TstQ : FixedCommand
	{
		public TstQ() : base("*TST?") { }
	}

	public class CalQ : FixedCommand
	{
		public CalQ() : base("*CAL?") { }
	}

	public class SystErrQ : FixedCommand
	{
		public SystErrQ() : base(":SYST:ERR?") { }
	}

	public class SystHvl : FixedCommand
	{
		public SystHvl(bool on) : base(":SYST:HVL " + (on ? "ON" : "OFF")) { }
	}

	public class SourDigExtFuncDio : FixedCommand
	{
		public SourDigExtFuncDio(int terminal) : base(":SOUR:DIG:EXT" + terminal + ":FUNC DIO") { }
	}

	public class SourDigExtFuncDinp : FixedCommand
	{
		public SourDigExtFuncDinp(int terminal) : base(":SOUR:DIG:EXT" + terminal + ":FUNC DINP") { }
	}

	public class SourDigExtFuncTinp : FixedCommand
	{
		public SourDigExtFuncTinp(int terminal) : base(":SOUR:DIG:EXT" + terminal + ":FUNC TINP") { }
	}

	public class SourDigData : ScpiCommand
	{
		public int Data
		{
			get { return data; }
			set { data = value; }
		}

		public override string Text
		{
			get { return ":SOUR:DIG:DATA " + data; }
		}

		private int data;
	}

	public class SourDigDataQ : FixedCommand
	{
		public SourDigDataQ() : base(":SOUR:DIG:DATA?") { }
	}

	public class ArmTranSourAint : ChannelCommand
	{
		public ArmTranSourAint() : base(":ARM:TRAN:SOUR", "AINT") { }
	}

	public class ArmAcqSourAint : ChannelCommand
	{
		public ArmAcqSourAint() : base(":ARM:ACQ:SOUR", "AINT") { }
	}

	public class SourToutStatOff : ChannelCommand
	{
		public SourToutStatOff() : base(":SOUR:TOUT:STAT", "OFF") { }
	}

	public class SensToutStatOff : ChannelCommand
	{
		public SensToutStatOff() : base(":SENS:TOUT:STAT", "OFF") { }
	}

	/// <summary>
	/// Reply to *IDN?: maker, model, serial and ROM revision.
	/// </summary>
	public class IdnQR
	{
		public static IdnQR Parse(string[] fields)
		{
			if (fields.Length < 4) throw new FormatException("*IDN? reply has " + fields.Length + " fields");
			IdnQR reply = new IdnQR();
			reply.revision = fields[3].Trim();
			return reply;
		}

		public string Revision
		{
			get { return revision; }
		}

		private string revision;
	}

	/// <summary>
	/// Reply to *OPT?: one field per slot 1 to 10, "MODEL/REVISION", "MODEL" or "0" for an empty
	/// slot.
	/// </summary>
	public class OptQR
	{
		public static OptQR Parse(string[] fields)
		{
			OptQR reply = new OptQR();
			reply.models = new string[fields.Length];
			reply.revisions = new string[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				string field = fields[i].Trim();
				if (field.Length == 0 || field == "0") continue;
				int slash = field.IndexOf('/');
				reply.models[i] = slash < 0 ? field : field.Substring(0, slash);
				reply.revisions[i] = slash < 0 ? null : field.Substring(slash + 1);
			}
			return reply;
		}

		/// <summary>Model per slot, index 0 for slot 1; null where the slot is empty.</summary>
		public string[] Models
		{
			get { return models; }
		}

		/// <summary>Revision per slot; null where the reply gave none.</summary>
		public string[] Revisions
		{
			get { return revisions; }
		}

		private string[] models;
		private string[] revisions;
	}

	/// <summary>
	/// Reply to :SYST:ERR?, e.g. -222,"Data out of range; Channel2".
	/// </summary>
	public class SystErrQR
	{
		public static SystErrQR Parse(string[] fields)
		{
			SystErrQR reply = new SystErrQR();
			reply.code = int.Parse(fields[0].Trim(), CultureInfo.InvariantCulture);
			reply.message = fields.Length > 1 ? fields[1] : string.Empty;
			return reply;
		}

		public int Code
		{
			get { return code; }
		}

		public string Message
		{
			get { return message; }
		}

		private int code;
		private string message;
	}

	public class SourDigDataQR
	{
		public static SourDigDataQR Parse(string reply)
		{
			SourDigDataQR result = new SourDigDataQR();
			result.data = uint.Parse(reply.Trim(), CultureInfo.InvariantCulture);
			return result;
		}

		public uint Data
		{
			get { return data; }
		}

		private uint data;
	}

	/// <summary>
	/// Reply to *TST?: 0 when every module of the frame passed; the error queue tells which failed.
	/// </summary>
	public class TstQR
	{
		/// <summary>Throws FormatException unless the reply is the unit's result code.</summary>
		public static TstQR Parse(string reply)
		{
			int.Parse(reply.Trim(), CultureInfo.InvariantCulture);
			return new TstQR();
		}
	}

	/// <summary>
	/// Reply to *CAL?: 0 when every module of the frame was calibrated; the error queue tells which
	/// failed.
	/// </summary>
	public class CalQR
	{
		/// <summary>Throws FormatException unless the reply is the unit's result code.</summary>
		public static CalQR Parse(string reply)
		{
			int.Parse(reply.Trim(), CultureInfo.InvariantCulture);
			return new CalQR();
		}
	}
}
