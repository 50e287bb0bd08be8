// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): each handler added to TokenReceived is
// given the device's registration token on the main thread; messages come only from Deliver (the
// host's push command) and reach MessageReceived on the main thread, held until a handler is added.
// Test hooks: Token, Deliver, Reset.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Firebase.Messaging
{
	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public string Token { get; }
		internal TokenReceivedEventArgs(string token) { Token = token; }
	}

	public sealed class FirebaseMessage
	{
		public IDictionary<string, string> Data { get; }
		internal FirebaseMessage(IDictionary<string, string> data) { Data = data; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public FirebaseMessage Message { get; }
		internal MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
	}

	public static class FirebaseMessaging
	{
		static readonly object gate = new object();
		static readonly List<EventHandler<TokenReceivedEventArgs>> tokenHandlers = new List<EventHandler<TokenReceivedEventArgs>>();
		static readonly List<EventHandler<MessageReceivedEventArgs>> messageHandlers = new List<EventHandler<MessageReceivedEventArgs>>();
		static readonly List<FirebaseMessage> pending = new List<FirebaseMessage>();

		/// <summary>Test hook: the device's registration token (fixed per process unless set).</summary>
		public static string Token = "fcm-token-" + Guid.NewGuid().ToString("N").Substring(0, 12);

		public static event EventHandler<TokenReceivedEventArgs> TokenReceived
		{
			add
			{
				if (value == null) return;
				lock (gate) tokenHandlers.Add(value);
				string token = Token;
				Engine.Post(() =>
				{
					lock (gate) if (!tokenHandlers.Contains(value)) return;
					Console.WriteLine("[Firebase] TokenReceived " + token);
					value(null, new TokenReceivedEventArgs(token));
				});
			}
			remove { lock (gate) tokenHandlers.Remove(value); }
		}

		public static event EventHandler<MessageReceivedEventArgs> MessageReceived
		{
			add
			{
				if (value == null) return;
				lock (gate)
				{
					messageHandlers.Add(value);
					foreach (FirebaseMessage m in pending) Raise(m);
					pending.Clear();
				}
			}
			remove { lock (gate) messageHandlers.Remove(value); }
		}

		/// <summary>Test hook (the host's push command): a message with this data arrives.</summary>
		public static void Deliver(IDictionary<string, string> data)
		{
			var message = new FirebaseMessage(new Dictionary<string, string>(data ?? new Dictionary<string, string>()));
			Console.WriteLine("[Firebase] MessageReceived " + string.Join(" ", message.Data.Select(kv => kv.Key + "=" + kv.Value)));
			lock (gate)
			{
				if (messageHandlers.Count == 0) pending.Add(message);
				else Raise(message);
			}
		}

		static void Raise(FirebaseMessage message)
		{
			Engine.Post(() =>
			{
				EventHandler<MessageReceivedEventArgs>[] handlers;
				lock (gate) handlers = messageHandlers.ToArray();
				foreach (var h in handlers) h(null, new MessageReceivedEventArgs(message));
			});
		}

		/// <summary>Test hook: a fresh process (no handlers, no held messages; the token is kept).</summary>
		public static void Reset()
		{
			lock (gate) { tokenHandlers.Clear(); messageHandlers.Clear(); pending.Clear(); }
		}
	}
}
