// Stand-in for the UniRx library: ReactiveProperty, a value that tells its subscribers when it changes.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public class ReactiveProperty<T> : IObservable<T>
	{
		T value;
		Subject<T> changes = new Subject<T>();

		public ReactiveProperty() { }
		public ReactiveProperty(T initialValue) { value = initialValue; }

		public T Value
		{
			get { return value; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
				SetValueAndForceNotify(value);
			}
		}

		public void SetValueAndForceNotify(T value)
		{
			this.value = value;
			changes.OnNext(value);
		}

		// A subscriber gets the current value at once, then every change.
		public IDisposable Subscribe(IObserver<T> observer)
		{
			var d = changes.Subscribe(observer);
			observer.OnNext(value);
			return d;
		}

		public override string ToString() { return value == null ? "(null)" : value.ToString(); }
	}
}
