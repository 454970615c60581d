// Stand-in for the UniRx library: the Subscribe overloads that take delegates.
using System;

namespace UniRx
{
	public static class ObservableExtensions
	{
		static readonly Action<Exception> Throw = e => { throw e; };
		static readonly Action Nop = () => { };

		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return source.Subscribe(new AnonymousObserver<T>(x => { }, Throw, Nop));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, Throw, Nop));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, onError, Nop));
		}
	}
}
