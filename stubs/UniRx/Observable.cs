// Stand-in for the UniRx library: the Observable factories and operators that src/ calls; time and frames follow the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UniRx
{
	public static class Observable
	{
		// ---- factories ----

		public static IObservable<long> Timer(TimeSpan dueTime) { return TimerCore(dueTime, null); }

		public static IObservable<long> Timer(TimeSpan dueTime, TimeSpan period) { return TimerCore(dueTime, period); }

		// Counts scaled game time from the frame after subscribing; emits 0, 1, 2... and ends after the first when there is no period.
		static IObservable<long> TimerCore(TimeSpan dueTime, TimeSpan? period)
		{
			return new AnonymousObservable<long>(o =>
			{
				bool disposed = false;
				double elapsed = 0, next = Math.Max(0, dueTime.TotalSeconds);
				long count = 0;
				MainThreadLoop.Instance.AddTick(() =>
				{
					if (disposed) return false;
					elapsed += Time.deltaTime;
					while (elapsed >= next)
					{
						o.OnNext(count++);
						if (disposed) return false;
						if (period == null)
						{
							o.OnCompleted();
							return false;
						}
						if (period.Value.TotalSeconds <= 0) { next = elapsed + double.Epsilon; break; }
						next += period.Value.TotalSeconds;
					}
					return true;
				});
				return Disposable.Create(() => disposed = true);
			});
		}

		// Emits 0, 1, 2... once every frame.
		public static IObservable<long> EveryUpdate()
		{
			return new AnonymousObservable<long>(o =>
			{
				bool disposed = false;
				long count = 0;
				MainThreadLoop.Instance.AddTick(() =>
				{
					if (disposed) return false;
					o.OnNext(count++);
					return !disposed;
				});
				return Disposable.Create(() => disposed = true);
			});
		}

		// Runs the coroutine on the player loop; disposing cancels its token and mutes it.
		public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
		{
			return new AnonymousObservable<T>(o =>
			{
				var cts = new CancellationTokenSource();
				var muted = new AnonymousObserver<T>(o.OnNext, o.OnError, o.OnCompleted);
				MainThreadLoop.Instance.StartCoroutine(Guard(coroutine(muted, cts.Token), muted.OnError));
				return Disposable.Create(() =>
				{
					muted.stopped = true;
					cts.Cancel();
				});
			});
		}

		// Runs the coroutine on the player loop; when it ends the stream gives one Unit and completes.
		public static IObservable<Unit> ToObservable(this IEnumerator coroutine)
		{
			return new AnonymousObservable<Unit>(o =>
			{
				var muted = new AnonymousObserver<Unit>(o.OnNext, o.OnError, o.OnCompleted);
				MainThreadLoop.Instance.StartCoroutine(Finish(Guard(coroutine, muted.OnError), muted));
				return Disposable.Create(() => muted.stopped = true);
			});
		}

		static IEnumerator Finish(IEnumerator body, AnonymousObserver<Unit> o)
		{
			yield return body;
			if (o.stopped) yield break;
			o.OnNext(Unit.Default);
			o.OnCompleted();
		}

		// Steps a coroutine, turning an exception into OnError.
		static IEnumerator Guard(IEnumerator body, Action<Exception> onError)
		{
			while (true)
			{
				object current;
				try
				{
					if (!body.MoveNext()) yield break;
					current = body.Current;
				}
				catch (Exception e)
				{
					onError(e);
					yield break;
				}
				yield return current;
			}
		}

		// ---- operators ----

		public static IObservable<T> AsObservable<T>(this IObservable<T> source)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(o));
		}

		public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector)
		{
			return new AnonymousObservable<R>(o => source.Subscribe(new AnonymousObserver<T>(x =>
			{
				R r;
				try { r = selector(x); }
				catch (Exception e) { o.OnError(e); return; }
				o.OnNext(r);
			}, o.OnError, o.OnCompleted)));
		}

		// Each value starts an inner stream; values of all of them pass on; it completes once the source and every inner stream have.
		public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector)
		{
			return new AnonymousObservable<R>(o =>
			{
				var group = new CompositeDisposable();
				int active = 1;
				Action done = () => { if (--active == 0) o.OnCompleted(); };
				group.Add(source.Subscribe(new AnonymousObserver<T>(x =>
				{
					IObservable<R> inner;
					try { inner = selector(x); }
					catch (Exception e) { o.OnError(e); return; }
					active++;
					group.Add(inner.Subscribe(new AnonymousObserver<R>(o.OnNext, o.OnError, done)));
				}, o.OnError, done)));
				return group;
			});
		}

		public static IObservable<R> SelectMany<T, C, R>(this IObservable<T> source, Func<T, IObservable<C>> collectionSelector, Func<T, C, R> resultSelector)
		{
			return source.SelectMany(x => collectionSelector(x).Select(c => resultSelector(x, c)));
		}

		public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return new AnonymousObservable<T>(o =>
			{
				IDisposable sub = null;
				bool ended = false;
				sub = source.Subscribe(new AnonymousObserver<T>(x =>
				{
					if (ended) return;
					bool go;
					try { go = predicate(x); }
					catch (Exception e) { o.OnError(e); return; }
					if (go)
					{
						o.OnNext(x);
						return;
					}
					ended = true;
					o.OnCompleted();
					if (sub != null) sub.Dispose();
				}, o.OnError, o.OnCompleted));
				if (ended) sub.Dispose();
				return sub;
			});
		}

		// Completes when the component's object goes from active to inactive, or is destroyed.
		public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component component)
		{
			return new AnonymousObservable<T>(o =>
			{
				bool disposed = false;
				bool wasActive = component != null && component.gameObject.activeInHierarchy;
				var sub = source.Subscribe(o);
				MainThreadLoop.Instance.AddTick(() =>
				{
					if (disposed) return false;
					bool active = component != null && component.gameObject.activeInHierarchy;
					if ((wasActive && !active) || component == null)
					{
						o.OnCompleted();
						sub.Dispose();
						return false;
					}
					wasActive = active;
					return true;
				});
				return Disposable.Create(() =>
				{
					disposed = true;
					sub.Dispose();
				});
			});
		}

		// Each notification is passed on after the given scaled game time.
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return new AnonymousObservable<T>(o =>
			{
				bool disposed = false;
				Action<Action> later = a =>
				{
					double left = dueTime.TotalSeconds;
					MainThreadLoop.Instance.AddTick(() =>
					{
						if (disposed) return false;
						left -= Time.deltaTime;
						if (left > 0) return true;
						a();
						return false;
					});
				};
				var sub = source.Subscribe(new AnonymousObserver<T>(
					x => later(() => o.OnNext(x)),
					e => later(() => o.OnError(e)),
					() => later(o.OnCompleted)));
				return Disposable.Create(() =>
				{
					disposed = true;
					sub.Dispose();
				});
			});
		}

		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(x =>
			{
				try { onNext(x); }
				catch (Exception e) { o.OnError(e); return; }
				o.OnNext(x);
			}, o.OnError, o.OnCompleted)));
		}

		public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(o.OnNext, o.OnError, () =>
			{
				try { onCompleted(); }
				catch (Exception e) { o.OnError(e); return; }
				o.OnCompleted();
			})));
		}

		// The action runs when the subscription is disposed before the stream ended.
		public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
		{
			return new AnonymousObservable<T>(o =>
			{
				bool ended = false;
				var sub = source.Subscribe(new AnonymousObserver<T>(o.OnNext,
					e => { ended = true; o.OnError(e); },
					() => { ended = true; o.OnCompleted(); }));
				return Disposable.Create(() =>
				{
					if (!ended)
					{
						ended = true;
						onCancel();
					}
					sub.Dispose();
				});
			});
		}

		// An error ends the stream quietly.
		public static IObservable<T> CatchIgnore<T>(this IObservable<T> source)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(o.OnNext, e => o.OnCompleted(), o.OnCompleted)));
		}

		// An error of the given kind goes to the handler and ends the stream quietly; others pass on.
		public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(o.OnNext, e =>
			{
				var ex = e as TException;
				if (ex == null)
				{
					o.OnError(e);
					return;
				}
				errorAction(ex);
				o.OnCompleted();
			}, o.OnCompleted)));
		}

		// Notifications are passed on at the next Update of the player loop.
		public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(
				x => MainThreadLoop.Post(() => o.OnNext(x)),
				e => MainThreadLoop.Post(() => o.OnError(e)),
				() => MainThreadLoop.Post(o.OnCompleted))));
		}

		public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError)
		{
			return new AnonymousObservable<T>(o => source.Subscribe(new AnonymousObserver<T>(o.OnNext, e =>
			{
				onError(e);
				o.OnError(e);
			}, o.OnCompleted)));
		}

		public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
		{
			return source.Select(x => Unit.Default);
		}

		// A coroutine on the player loop that lasts until the stream ends; an error is rethrown there.
		public static Coroutine StartAsCoroutine<T>(this IObservable<T> source)
		{
			return MainThreadLoop.Instance.StartCoroutine(WaitEnd(source));
		}

		static IEnumerator WaitEnd<T>(IObservable<T> source)
		{
			bool ended = false;
			Exception error = null;
			source.Subscribe(new AnonymousObserver<T>(x => { }, e => { error = e; ended = true; }, () => ended = true));
			while (!ended) yield return null;
			if (error != null) throw error;
		}
	}
}
