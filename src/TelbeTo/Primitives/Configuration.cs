using System.Collections;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Which module sits in which slot, read from the units: *IDN? for the ROM revision and *OPT?
	/// for the module and revision of each slot. A masked slot leaves Map but stays in MasklessMap.
	/// </summary>
	public class Configuration
	{
		public const int ReadTimeout = 5000; // ms

		public Configuration(IControlUnitIOCollection cuios)
		{
			ArrayList list = new ArrayList();
			ports = new ChannelUnitPortMap();
			for (int frame = 0; frame < cuios.Count; frame++)
			{
				IControlUnitIO cuio = cuios[frame];
				cuio.ClearBuffer();
				cuio.Write(new IdnQ());
				IdnQR idn = IdnQR.Parse(cuio.ReadCsvAsStringArray(ReadTimeout));
				cuio.Write(new OptQ());
				OptQR opt = OptQR.Parse(cuio.ReadCsvAsStringArray(ReadTimeout));
				for (int i = 0; i < opt.Models.Length && i < ModuleSlot.SlotsPerFrame; i++)
				{
					if (opt.Models[i] == null) continue;
					Slot slot = new Slot(frame * 100 + i + 1);
					SmuDescriptor descriptor = new SmuDescriptor("SMU" + slot.Number, new Descriptor(opt.Models[i]));
					Smu smu = new Smu(descriptor, slot, opt.Models[i], opt.Revisions[i] != null ? opt.Revisions[i] : idn.Revision);
					list.Add(smu);
					ports[smu.Channel] = new ChannelUnitPort(smu.Channel);
				}
			}
			units = (ChannelUnit[])list.ToArray(typeof(ChannelUnit));
			masked = new ArrayList();
			highVoltage = new ArrayList();
		}

		public ResourceMap MasklessMap
		{
			get { return new ResourceMap(units); }
		}

		/// <summary>The units of the slots that are not masked.</summary>
		public ResourceMap Map
		{
			get
			{
				ArrayList list = new ArrayList();
				lock (masked)
				{
					foreach (ChannelUnit unit in units)
					{
						if (!masked.Contains(unit.Slot)) list.Add(unit);
					}
				}
				return new ResourceMap((ChannelUnit[])list.ToArray(typeof(ChannelUnit)));
			}
		}

		public ChannelUnitPortMap Ports
		{
			get { return ports; }
		}

		public ChannelUnit[] GetChannelUnits()
		{
			return Map.GetChannelUnits();
		}

		public void Mask(Slot slot)
		{
			lock (masked)
			{
				if (!masked.Contains(slot)) masked.Add(slot);
			}
		}

		public void Unmask(Slot slot)
		{
			lock (masked)
			{
				masked.Remove(slot);
			}
		}

		/// <summary>Records whether the channel's port holds a high voltage.</summary>
		public void SetHighVoltage(Channel channel, bool on)
		{
			lock (highVoltage)
			{
				highVoltage.Remove(channel);
				if (on) highVoltage.Add(channel);
			}
		}

		public bool HasHighVoltage(int frameIndex)
		{
			lock (highVoltage)
			{
				foreach (Channel channel in highVoltage)
				{
					if (channel.FrameIndex == frameIndex) return true;
				}
			}
			return false;
		}

		private ChannelUnit[] units;
		private ArrayList masked;
		private ChannelUnitPortMap ports;
		private ArrayList highVoltage;
	}
}
