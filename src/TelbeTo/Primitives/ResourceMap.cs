using System.Collections;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The units of a configuration by their descriptors.
	/// </summary>
	public class ResourceMap
	{
		public ResourceMap(ChannelUnit[] units)
		{
			this.units = units;
		}

		/// <summary>The unit that the descriptor names, or null.</summary>
		public ChannelUnit this[IResourceDescriptor descriptor]
		{
			get
			{
				foreach (ChannelUnit unit in units)
				{
					if (unit.Descriptor.Equals(descriptor)) return unit;
				}
				return null;
			}
		}

		public ResourceDescriptorSet GetResourceDescriptors()
		{
			ResourceDescriptorSet set = new ResourceDescriptorSet();
			foreach (ChannelUnit unit in units) set.Add(unit.Descriptor);
			return set;
		}

		/// <summary>A new set on each call, so a caller may add to it.</summary>
		public SmuDescriptorSet GetSmuDescriptors()
		{
			SmuDescriptorSet set = new SmuDescriptorSet();
			foreach (ChannelUnit unit in units)
			{
				if (unit is Smu) set.Add((SmuDescriptor)unit.Descriptor);
			}
			return set;
		}

		public ChannelUnit[] GetChannelUnits()
		{
			return (ChannelUnit[])units.Clone();
		}

		private ChannelUnit[] units;
	}
}
