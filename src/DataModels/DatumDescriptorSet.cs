using System;
using System.Collections;

namespace Agilent.B1500.DataModels
{
	/// <summary>
	/// An ordered set of datum descriptors with unique names.
	/// </summary>
	public class DatumDescriptorSet
	{
		public DatumDescriptorSet()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public DatumDescriptor this[int index]
		{
			get { return (DatumDescriptor)items[index]; }
		}

		/// <summary>Throws ArgumentException when a descriptor of that name is already held.</summary>
		public void Add(DatumDescriptor descriptor)
		{
			if (descriptor == null) throw new ArgumentNullException("descriptor");
			if (items.Contains(descriptor)) throw new ArgumentException("Duplicate datum name: " + descriptor.Name);
			items.Add(descriptor);
		}

		public int IndexOf(DatumDescriptor descriptor)
		{
			return items.IndexOf(descriptor);
		}

		/// <summary>Removes every descriptor that the other set holds.</summary>
		public void Remove(DatumDescriptorSet other)
		{
			foreach (DatumDescriptor descriptor in other.items) items.Remove(descriptor);
		}

		public DatumDescriptorSet Clone()
		{
			DatumDescriptorSet copy = new DatumDescriptorSet();
			copy.items.AddRange(items);
			return copy;
		}

		private ArrayList items;
	}
}
