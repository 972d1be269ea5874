/*
 * Keeps resource descriptors in the order they were added and gives indexed read access to them
 * through IResourceDescriptorSet.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
	/// <summary>
	/// An ordered list of resource descriptors.
	/// </summary>
	public class ResourceDescriptorSet : IResourceDescriptorSet
	{
		public ResourceDescriptorSet()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public IResourceDescriptor this[int index]
		{
			get { return (IResourceDescriptor)items[index]; }
		}

		/// <summary>
		/// Null entries and duplicates are both accepted, since nothing is checked here.
		/// </summary>
		public void Add(IResourceDescriptor descriptor)
		{
			items.Add(descriptor);
		}

		private ArrayList items;
	}
}
