/*
 * An ordered list of SMU descriptors kept in an ArrayList: Add appends without checking for
 * duplicates, and IndexOf returns the first entry equal by SmuDescriptor.Equals, which compares
 * names only, or -1.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	public class SmuDescriptorSet
	{
		public SmuDescriptorSet()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public SmuDescriptor this[int index]
		{
			get { return (SmuDescriptor)items[index]; }
		}

		public void Add(SmuDescriptor descriptor)
		{
			items.Add(descriptor);
		}

		public int IndexOf(SmuDescriptor descriptor)
		{
			return items.IndexOf(descriptor);
		}

		public SmuDescriptor[] ToArray()
		{
			return (SmuDescriptor[])items.ToArray(typeof(SmuDescriptor));
		}

		private ArrayList items;
	}
}
