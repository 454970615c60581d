// Stand-in for the UniRx library: CompositeDisposable, a set of subscriptions disposed together.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public class CompositeDisposable : IDisposable
	{
		List<IDisposable> items = new List<IDisposable>();
		bool disposed;

		internal void Add(IDisposable item)
		{
			if (item == null) return;
			if (disposed) { item.Dispose(); return; }
			items.Add(item);
		}

		// Disposes every item; the set stays usable.
		public void Clear()
		{
			var all = items.ToArray();
			items.Clear();
			foreach (var d in all) d.Dispose();
		}

		public void Dispose()
		{
			disposed = true;
			Clear();
		}
	}
}
