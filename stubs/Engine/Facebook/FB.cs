// Stands in for the Facebook SDK for Unity (FB), a sign-in and sharing service that is not rebuilt here:
// log-in signs in the local user (kept in PlayerPrefs like the SDK keeps its token), shares and app
// requests are printed, and every callback is called on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET }

	public sealed class FB
	{
		const string UserKey = "fb_user";

		static FB() { EngineHost.Resetting += () => IsInitialized = false; }

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return IsInitialized && PlayerPrefs.GetString(UserKey, "") != ""; } }

		public static void Init(InitDelegate onInitComplete = null)
		{
			Later(() => { IsInitialized = true; if (onInitComplete != null) onInitComplete(); });
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			Later(() =>
			{
				PlayerPrefs.SetString(UserKey, Environment.UserName);
				Debug.Log("Facebook: logged in as " + Environment.UserName);
				Answer(callback, new Result(null));
			});
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			Debug.Log(string.Format("Facebook: shared \"{0}\" {1} {2}", contentTitle, contentDescription, contentURL));
			Later(() => Answer(callback, new Result(null)));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			Debug.Log("Facebook: app request \"" + message + "\"");
			Later(() => Answer(callback, new Result(null)));
		}

		// The graph answers with the signed-in user's profile only.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Later(() => Answer(callback, IsLoggedIn
				? new Result(null, new Dictionary<string, object> { { "name", PlayerPrefs.GetString(UserKey, "") } })
				: new Result("not logged in")));
		}

		static void Answer<T>(FacebookDelegate<T> callback, Result r) where T : IResult
		{
			if (callback != null) callback((T)(IResult)r);
		}

		static void Later(Action a) => EngineHost.Later(a);
	}
}
