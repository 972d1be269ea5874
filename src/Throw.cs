/*
 * Guard helpers: ForNull throws ArgumentNullException, ForNullArgs checks each argument but
 * accepts a null array, and ForNullItem rejects a null array or any null element.
 */
using System;

namespace Agilent.B1500.Instrumentation.Models.TelbeTo.Functions
{
	internal class Throw
	{
		public static void ForNull(object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException();
			}
		}

		public static void ForNullArgs(params object[] objs)
		{
			if (objs == null)
			{
				return;
			}

			foreach (object o in objs)
			{
				ForNull(o);
			}
		}

		public static void ForNullItem(Array array)
		{
			ForNull(array);
			foreach (object item in array)
			{
				if (item == null)
				{
					throw new ArgumentException();
				}
			}
		}
	}
}
