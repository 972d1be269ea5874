using System.Collections;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives
{
	/// <summary>
	/// The port of each configured channel; a channel without a port gives null.
	/// </summary>
	public class ChannelUnitPortMap : IEnumerable
	{
		public ChannelUnitPortMap()
		{
			ports = new Hashtable();
			channels = new ArrayList();
		}

		public ChannelUnitPort this[Channel channel]
		{
			get { lock (ports) return (ChannelUnitPort)ports[channel]; }
			set
			{
				lock (ports)
				{
					if (!ports.ContainsKey(channel)) channels.Add(channel);
					ports[channel] = value;
				}
			}
		}

		/// <summary>Enumerates the ports in the order their channels were added.</summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList list = new ArrayList();
			lock (ports)
			{
				foreach (Channel channel in channels) list.Add(ports[channel]);
			}
			return list.GetEnumerator();
		}

		private Hashtable ports;
		private ArrayList channels;
	}
}
