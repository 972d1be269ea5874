using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Base of everything that applies settings to the units of a context.
	/// </summary>
	public abstract class Setup
	{
		/// <summary>Time allowed for each reply while errors are read, in ms.</summary>
		public const int ErrorQueryTimeout = 5000;

		protected Setup(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			this.context = context;
		}

		/// <summary>The context that the program works on; the caller sets it after connecting.</summary>
		public static ISetupContext GlobalContext
		{
			get { return globalContext; }
			set { globalContext = value; }
		}

		public ISetupContext Context
		{
			get { return context; }
		}

		/// <summary>Takes another context; derived setups also return to their defaults.</summary>
		public virtual void Preset(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			this.context = context;
		}

		/// <summary>Sends the settings to the units.</summary>
		public abstract void SetUp();

		public void ThrowOnError()
		{
			ThrowOnError(context, null);
		}

		/// <summary>
		/// Empties every unit's error queue and throws GenericSetupException listing the errors
		/// found, except those whose codes the mask holds; a null mask masks nothing.
		/// </summary>
		public static void ThrowOnError(ISetupContext context, ErrorCode[] mask)
		{
			string notes = string.Empty;
			foreach (IControlUnitIO cuio in context.Cuios)
			{
				cuio.ClearBuffer();
				notes += ReadErrors(cuio, mask);
			}
			if (notes.Length > 0) throw new GenericSetupException(notes);
		}

		/// <summary>Reads the unit's error queue up to code 0, e.g. "(-222) Data out of range; ".</summary>
		public static string ReadErrors(IControlUnitIO cuio, ErrorCode[] mask)
		{
			string notes = string.Empty;
			while (true)
			{
				cuio.Write(new SystErrQ());
				SystErrQR response = SystErrQR.Parse(cuio.ReadCsvAsStringArray(ErrorQueryTimeout));
				if (response.Code == 0) break;
				if (mask != null && Array.IndexOf(mask, new ErrorCode(response.Code)) >= 0) continue;
				notes += ComposeErrorNote(response.Code, response.Message);
			}
			return notes;
		}

		/// <summary>
		/// Empties the error queue of the slot's frame and returns the notes of the errors that
		/// name the slot's channel, e.g. "; Channel5" for slot 105.
		/// </summary>
		public string QueryErrorNotes(Slot slot, int timeout)
		{
			string notes = string.Empty;
			IControlUnitIO cuio = context.Cuios[slot.Number / 100];
			string chanStr = "; Channel" + (slot.Number % 100);
			while (true)
			{
				cuio.Write(new SystErrQ());
				SystErrQR response = SystErrQR.Parse(cuio.ReadCsvAsStringArray(timeout));
				if (response.Code == 0) break;
				if (response.Message.Contains(chanStr)) notes += ComposeErrorNote(response.Code, response.Message);
			}
			return notes;
		}

		/// <summary>Waits until every unit has finished the operations it was given.</summary>
		public void WaitForCompletion()
		{
			foreach (IControlUnitIO cuio in context.Cuios)
			{
				cuio.QueryAsString(new OpcQ(), ErrorQueryTimeout);
			}
		}

		/// <summary>Runs method while no other thread uses the frame's unit through this call.</summary>
		public void ExecWithCuioLockContext(int frame, Action method)
		{
			lock (context.Cuios[frame])
			{
				method();
			}
		}

		/// <summary>The configured SMU that the descriptor names, or null.</summary>
		public Smu MapInCtxt(ISmuDescriptor descriptor)
		{
			return context.Configuration.Map[(SmuDescriptor)descriptor] as Smu;
		}

		public void UpdateHighVoltagePort(ChannelUnitPort port, bool highVoltage)
		{
			context.Configuration.SetHighVoltage(port.Channel, highVoltage);
		}

		/// <summary>Lights each frame's high-voltage lamp while one of its channels is at a high voltage.</summary>
		public void UpdateHighVoltageLamp()
		{
			for (int frame = 0; frame < context.Cuios.Count; frame++)
			{
				context.Cuios[frame].Write(new SystHvl(context.Configuration.HasHighVoltage(frame)));
			}
			context.Cuios.FlushAllQueues();
		}

		/// <summary>Writes the command for the channel to its frame, e.g. ":TRIG:COUN 11,(@1)".</summary>
		protected void WriteTo(Channel channel, string header, string parameters)
		{
			context.Cuios[channel.FrameIndex].Write(new ChannelCommand(header, parameters, channel));
		}

		protected void WriteTo(ChannelCollection channels, string header, string parameters)
		{
			foreach (Channel channel in channels) WriteTo(channel, header, parameters);
		}

		private static string ComposeErrorNote(int code, string message)
		{
			return "(" + code + ") " + message + "; ";
		}

		private static ISetupContext globalContext;
		private ISetupContext context;
	}
}
