/*
 * Holds an extra wait offset in seconds and sends it to the instrument. On SetUp it writes a
 * :SYST:WAIT:OFFS command with the formatted offset to each control unit in the context. Preset
 * returns the offset to 0, and Clone gives the copy its own QualifiedDouble.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Extra waiting (Offset, s, by default none) that every frame adds before each point.
	/// </summary>
	public class WaitTimeSetup : Setup, IWaitTimeSetup
	{
		public WaitTimeSetup(ISetupContext context) : base(context)
		{
			offset = new QualifiedDouble(0.0);
		}

		public QualifiedDouble Offset
		{
			get { return offset; }
		}

		public override void Preset(ISetupContext context)
		{
			base.Preset(context);
			offset = new QualifiedDouble(0.0);
		}

		public object Clone()
		{
			WaitTimeSetup copy = (WaitTimeSetup)MemberwiseClone();
			copy.offset = new QualifiedDouble(offset.Value);
			return copy;
		}

		public override void SetUp()
		{
			// Each control unit receives the same value, so all of them wait alike.
			foreach (IControlUnitIO cuio in Context.Cuios) cuio.Write(new FixedCommand(":SYST:WAIT:OFFS " + ScpiCommand.Format(offset.Value)));
		}

		private QualifiedDouble offset;
	}
}
