/*
 * Holds ports in a list in the order they were added, read back by index; Add does no checks, so
 * duplicates and null are kept.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// Ports in the order they were added.
	/// </summary>
	public class ChannelUnitPortCollection
	{
		public ChannelUnitPortCollection()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public ChannelUnitPort this[int index]
		{
			get { return (ChannelUnitPort)items[index]; }
		}

		public void Add(ChannelUnitPort port)
		{
			items.Add(port);
		}

		private ArrayList items;
	}
}
