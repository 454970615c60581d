// Stand-in for the UniRx library: Disposable, small IDisposable helpers.
using System;

namespace UniRx
{
	internal static class Disposable
	{
		public static readonly IDisposable Empty = new ActionDisposable(null);

		public static IDisposable Create(Action dispose) { return new ActionDisposable(dispose); }

		class ActionDisposable : IDisposable
		{
			Action dispose;

			public ActionDisposable(Action dispose) { this.dispose = dispose; }

			public void Dispose()
			{
				var d = dispose;
				dispose = null;
				if (d != null) d();
			}
		}
	}
}
