/*
 * Holds one ControlUnitIO per frame address, in address order. Queue, error and buffer operations
 * are applied to each connection in turn. If any connection fails to open, the constructor
 * disposes those already open and rethrows.
 */
using System;
using System.Collections;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TelbeTo.Primitives;

namespace Agilent.B1500.Instrumentation.Bus
{
	/// <summary>
	/// One connection per frame, in the order of the addresses.
	/// </summary>
	public class ControlUnitIOCollection : IControlUnitIOCollection, IDisposable
	{
		public ControlUnitIOCollection(string[] addresses)
		{
			// A null or empty list is rejected before any connection is attempted.
			if (addresses == null || addresses.Length == 0) throw new ArgumentException("no frame address", "addresses");
			items = new ArrayList();
			try
			{
				foreach (string address in addresses) items.Add(new ControlUnitIO(address));
			}
			catch
			{
				// At this point items holds only the connections that opened, so only those are
				// closed.
				Dispose();
				throw;
			}
		}

		public int Count
		{
			get { return items.Count; }
		}

		public IControlUnitIO this[int index]
		{
			get { return (IControlUnitIO)items[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public void OpenAllQueues()
		{
			foreach (IControlUnitIO cuio in items) cuio.OpenQueue();
		}

		public void CloseAllQueues()
		{
			foreach (IControlUnitIO cuio in items) cuio.CloseQueue();
		}

		public void FlushAllQueues()
		{
			foreach (IControlUnitIO cuio in items) cuio.FlushQueue();
		}

		public void ClearAllErrors()
		{
			foreach (IControlUnitIO cuio in items)
			{
				// *CLS is flushed straight after it is written, so it is sent even when that
				// connection is queueing.
				cuio.Write(new Cls());
				cuio.FlushQueue();
			}
		}

		public void ClearAllBuffers()
		{
			foreach (IControlUnitIO cuio in items) cuio.ClearBuffer();
		}

		public void Dispose()
		{
			// Only ControlUnitIO instances are added, so this cast always holds.
			foreach (ControlUnitIO cuio in items) cuio.Dispose();
		}

		private ArrayList items;
	}
}
