/*
 * Describes a module found in a slot by its descriptor, model and revision, and derives the
 * channel that addresses it from the slot number.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// A module in a slot, with the channel that its slot number gives.
	/// </summary>
	public class ChannelUnit
	{
		public ChannelUnit(IResourceDescriptor descriptor, Slot slot, string model, string revision)
		{
			this.descriptor = descriptor;
			this.slot = slot;
			this.model = model;
			this.revision = revision;
			// The slot number is frame * 100 + slot, so integer division and remainder split it:
			// 203 gives frame index 2 and channel number 3, and 7 gives frame index 0 and channel
			// number 7.
			this.channel = new Channel(slot.Number / 100, slot.Number % 100);
		}

		public IResourceDescriptor Descriptor
		{
			get { return descriptor; }
		}

		public Slot Slot
		{
			get { return slot; }
		}

		public string Model
		{
			get { return model; }
		}

		public string Revision
		{
			get { return revision; }
		}

		public Channel Channel
		{
			get { return channel; }
		}

		public override string ToString()
		{
			return descriptor.ToString();
		}

		private IResourceDescriptor descriptor;
		private Slot slot;
		private string model;
		private string revision;
		private Channel channel;
	}
}
