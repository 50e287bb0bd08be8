// Stand-in for UniRx: ObservableWWW's GET and POST requests as one-value observables of the reply
// text, the Timeout operator and Subscribe with callbacks. Requests are sent off the main thread
// through WebRouting; their results are delivered on the main thread through Engine.Post.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx
{
	public static class ObservableWWW
	{
		public static IObservable<string> Get(string url) { return Request(url, null, null); }
		public static IObservable<string> Post(string url, byte[] postData) { return Request(url, postData ?? new byte[0], null); }
		public static IObservable<string> Post(string url, WWWForm content) { return Request(url, content.data, content.headers); }
		public static IObservable<string> Post(string url, WWWForm content, Dictionary<string, string> headers)
		{
			var merged = new Dictionary<string, string>(content.headers);
			if (headers != null)
				foreach (var h in headers) merged[h.Key] = h.Value;
			return Request(url, content.data, merged);
		}

		/// <summary>Sends when subscribed; then OnNext(text) and OnCompleted, or OnError when the status is not 2xx or nothing answered.</summary>
		static IObservable<string> Request(string url, byte[] body, Dictionary<string, string> headers)
		{
			return new AnonymousObservable<string>(observer =>
			{
				bool disposed = false;
				Task.Run(() => WebRouting.Send(url, body, headers)).ContinueWith(t =>
				{
					string error = t.IsFaulted ? t.Exception.GetBaseException().Message : t.Result.error;
					string text = error == null ? t.Result.text : null;
					Engine.Post(() =>
					{
						if (disposed) return;
						if (error != null) observer.OnError(new Exception(error));
						else
						{
							observer.OnNext(text);
							observer.OnCompleted();
						}
					});
				}, TaskScheduler.Default);
				return new Disposer(() => disposed = true);
			});
		}
	}

	public static class Observable
	{
		/// <summary>Passes the source on, but fails with TimeoutException (on the main thread) when no value
		/// or end comes within dueTime of real time after subscribing or after the last value; later
		/// notifications from the source are dropped.</summary>
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return new AnonymousObservable<T>(observer =>
			{
				object gate = new object();
				int armed = 0;
				bool stopped = false;
				IDisposable subscription = null;
				void Arm(int id)
				{
					Task.Delay(dueTime).ContinueWith(_ => Engine.Post(() =>
					{
						lock (gate)
						{
							if (stopped || armed != id) return;
							stopped = true;
						}
						subscription?.Dispose();
						observer.OnError(new TimeoutException("No reply within " + dueTime.TotalSeconds + " s."));
					}), TaskScheduler.Default);
				}
				Arm(0);
				subscription = source.Subscribe(new ActionObserver<T>(
					value =>
					{
						int id;
						lock (gate)
						{
							if (stopped) return;
							id = ++armed;
						}
						Arm(id);
						observer.OnNext(value);
					},
					error =>
					{
						lock (gate) { if (stopped) return; stopped = true; }
						observer.OnError(error);
					},
					() =>
					{
						lock (gate) { if (stopped) return; stopped = true; }
						observer.OnCompleted();
					}));
				return new Disposer(() =>
				{
					lock (gate) stopped = true;
					subscription.Dispose();
				});
			});
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			return source.Subscribe(new ActionObserver<T>(onNext, onError, null));
		}
	}

	sealed class AnonymousObservable<T> : IObservable<T>
	{
		readonly Func<IObserver<T>, IDisposable> subscribe;
		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
		public IDisposable Subscribe(IObserver<T> observer) { return subscribe(observer); }
	}

	sealed class ActionObserver<T> : IObserver<T>
	{
		readonly Action<T> onNext;
		readonly Action<Exception> onError;
		readonly Action onCompleted;
		public ActionObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted) { this.onNext = onNext; this.onError = onError; this.onCompleted = onCompleted; }
		public void OnNext(T value) { onNext?.Invoke(value); }
		public void OnError(Exception error) { onError?.Invoke(error); }
		public void OnCompleted() { onCompleted?.Invoke(); }
	}

	sealed class Disposer : IDisposable
	{
		Action action;
		public Disposer(Action action) { this.action = action; }
		public void Dispose() { System.Threading.Interlocked.Exchange(ref action, null)?.Invoke(); }
	}
}
