// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB.Init, log-in with read or publish
// permissions, log-out, FB.API, AccessToken.CurrentAccessToken and the result interfaces the game
// reads. Nothing reaches Facebook: init and log-in succeed at once, granting the permissions asked
// (less FB.DeclinedPermissions); FB.API posts nothing and answers success. Callbacks run
// synchronously. Each call prints one line. Test hooks: NextLoginFails, NextLoginCancelled,
// DeclinedPermissions, AccountToken, Reset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { POST }

	public interface IResult
	{
		string Error { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string TokenString { get; }
		public string UserId { get; }
		public IEnumerable<string> Permissions { get; }

		internal AccessToken(string tokenString, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			Permissions = permissions.ToList().AsReadOnly();
			// The same derivation as the game server stand-in uses for the token's Facebook id.
			ulong n = BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(tokenString)), 0);
			UserId = "10" + (n % 10000000000000UL).ToString("D13");
		}
	}

	public static class FB
	{
		/// <summary>Test hook: the next log-in fails with an error and leaves the session as it was.</summary>
		public static bool NextLoginFails;
		/// <summary>Test hook: the next log-in is cancelled by the user (no error, not logged in).</summary>
		public static bool NextLoginCancelled;
		/// <summary>Test hook: permissions the user declines at every log-in (e.g. "email").</summary>
		public static List<string> DeclinedPermissions = new List<string>();
		/// <summary>Test hook: the access token string of the device's Facebook account (fixed per process).</summary>
		public static string AccountToken = "EAAB" + Guid.NewGuid().ToString("N");

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete)
		{
			Console.WriteLine("[Facebook] Init");
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn("LogInWithReadPermissions", permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn("LogInWithPublishPermissions", permissions, callback);
		}

		static void LogIn(string what, IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			List<string> asked = (permissions ?? new string[0]).ToList();
			Console.WriteLine("[Facebook] " + what + " " + string.Join(",", asked));
			var result = new Result();
			if (NextLoginFails)
				result.Error = "Facebook log-in failed.";
			else if (!NextLoginCancelled)
				AccessToken.CurrentAccessToken = new AccessToken(AccountToken, asked.Where(p => !DeclinedPermissions.Contains(p)));
			NextLoginFails = NextLoginCancelled = false;
			callback?.Invoke(result);
		}

		public static void LogOut()
		{
			Console.WriteLine("[Facebook] LogOut");
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			Console.WriteLine("[Facebook] API " + method + " " + query);
			callback?.Invoke(new Result());
		}

		/// <summary>Test hook: a fresh process (not initialised, logged out, hooks cleared).</summary>
		public static void Reset()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
			NextLoginFails = NextLoginCancelled = false;
			DeclinedPermissions = new List<string>();
		}
	}
}
