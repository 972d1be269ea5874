using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Starts the runs of a measurement's channels with :INIT, frame by frame, and stops them.
	/// </summary>
	public class InternalTrigger
	{
		public InternalTrigger(ISetupContext context)
		{
			Preset(context);
		}

		public void Preset(ISetupContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			this.context = context;
			channels = new ChannelCollection();
		}

		/// <summary>
		/// Arms each channel from its internal trigger, with period seconds between its points.
		/// </summary>
		public static void Arm(ISetupContext context, ChannelCollection channels, double period)
		{
			foreach (Channel channel in channels)
			{
				IControlUnitIO cuio = context.Cuios[channel.FrameIndex];
				ArmTranSourAint tran = new ArmTranSourAint();
				tran.Channel = channel;
				cuio.Write(tran);
				ArmAcqSourAint acq = new ArmAcqSourAint();
				acq.Channel = channel;
				cuio.Write(acq);
				cuio.Write(new ChannelCommand(":TRIG:TIM", ScpiCommand.Format(period), channel));
			}
		}

		/// <summary>
		/// Queues one :INIT per frame for the sources and the measuring channels; the first trigger
		/// of a measurement also resets those frames' time stamps. The caller flushes.
		/// </summary>
		public void Trigger(bool first, ChannelCollection sources, ChannelCollection measures)
		{
			ChannelCollection all = new ChannelCollection();
			foreach (Channel channel in sources) all.Add(channel);
			foreach (Channel channel in measures) all.Add(channel);
			for (int frame = 0; frame < context.Cuios.Count; frame++)
			{
				string list = ListOf(all, frame);
				if (list == null) continue;
				if (first) context.Cuios[frame].Write(new FixedCommand(":SYST:TIME:TIM:COUN:RES"));
				context.Cuios[frame].Write(new FixedCommand(":INIT " + list));
			}
			channels = all;
		}

		/// <summary>Ends the runs of the channels last triggered.</summary>
		public void Abort()
		{
			ChannelCollection triggered = channels;
			for (int frame = 0; frame < context.Cuios.Count; frame++)
			{
				string list = ListOf(triggered, frame);
				if (list == null) continue;
				context.Cuios[frame].Write(new FixedCommand(":ABOR " + list));
				context.Cuios[frame].FlushQueue();
			}
		}

		/// <summary>Reads every frame's error queue, leaving unread replies alone.</summary>
		public void ThrowOnErrorNoClearBuffer()
		{
			string notes = string.Empty;
			foreach (IControlUnitIO cuio in context.Cuios) notes += Setup.ReadErrors(cuio, null);
			if (notes.Length > 0) throw new GenericSetupException(notes);
		}

		/// <summary>"(@1,2)" for the channels on the frame; null when there are none.</summary>
		private static string ListOf(ChannelCollection channels, int frame)
		{
			string list = null;
			foreach (Channel channel in channels)
			{
				if (channel.FrameIndex == frame) list = (list == null ? "(@" : list + ",") + channel.Number;
			}
			return list == null ? null : list + ")";
		}

		private ISetupContext context;
		private volatile ChannelCollection channels;
	}
}
