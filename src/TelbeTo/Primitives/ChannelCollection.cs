/*
 * Keeps channels in the order they were first added, without duplicates, for enumeration and
 * lookup by index.
 */
using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// An ordered set of channels; adding a channel twice keeps one.
	/// </summary>
	public class ChannelCollection : IEnumerable
	{
		public ChannelCollection()
		{
			items = new ArrayList();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public Channel this[int index]
		{
			get { return (Channel)items[index]; }
		}

		public void Add(Channel channel)
		{
			// ArrayList.Contains compares by Channel.Equals, so adding a new Channel equal to one
			// already held does nothing; e.g. 0:(@3) added twice leaves Count at 1.
			if (!items.Contains(channel)) items.Add(channel);
		}

		public bool Contains(Channel channel)
		{
			return items.Contains(channel);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		private ArrayList items;
	}
}
