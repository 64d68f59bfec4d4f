/*
 * Keeps the player's coins, stars and score in PlayerPrefs, and wraps Facebook sign-in, link
 * sharing, friend invites and the profile name. Awake makes the first instance the shared Instance
 * and keeps it across scenes; a later one does not replace it and is not destroyed. Coins and
 * Stars go through Store, which saves the new value and then raises the matching event with the
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class UserController : MonoBehaviour
{
	// Raised after the new value is stored, with the change (new - old).
	public event Action<int> UserCoinsChanged;
	public event Action<int> UserStarsChanged;

	private static UserController instance;
	public static UserController Instance { get { return instance; } }

	private string userName = string.Empty;

	public int Coins
	{
		get { return PlayerPrefs.GetInt("coins", 0); }
		set { Store("coins", value, UserCoinsChanged); }
	}

	public int Stars
	{
		get { return PlayerPrefs.GetInt("stars", 0); }
		set { Store("stars", value, UserStarsChanged); }
	}

	/// <summary>
	/// For example, setting coins from 50 to 80 saves 80 and passes 30; a lower value passes a
	/// negative change.
	/// </summary>
	private void Store(string key, int value, Action<int> changed)
	{
		int delta = value - PlayerPrefs.GetInt(key, 0);
		PlayerPrefs.SetInt(key, value);
		if (changed != null) changed(delta);
	}

	public int Score
	{
		get { return PlayerPrefs.GetInt("score", 0); }
		set { PlayerPrefs.SetInt("score", value); }
	}

	public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	// Starts the sign-in service; a session kept from an earlier log-in is restored.
	public void Auth()
	{
		FB.Init(() => { if (FB.IsLoggedIn) StartCoroutine(GetFBSettings()); });
	}

	public void LogInFB(FacebookDelegate<ILoginResult> callback)
	{
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, callback);
	}

	public void FeedShare(string songName, int score, FacebookDelegate<IShareResult> callback)
	{
		FB.ShareLink(null, songName, score.ToString(), null, callback);
	}

	public void InviteFriend(FacebookDelegate<IAppRequestResult> callback)
	{
		FB.AppRequest("Come and play with me!", callback: callback);
	}

	// Reads the signed-in user's profile.
	public IEnumerator GetFBSettings()
	{
		// The coroutine waits frame by frame until the API callback sets done; on an error
		// userName keeps its earlier value.
		bool done = false;
		FB.API("me?fields=name", HttpMethod.GET, result =>
		{
			if (result.Error == null) userName = (string)result.ResultDictionary["name"];
			done = true;
		});
		while (!done) yield return null;
	}

	public void ShowLeaderboard()
	{
		// Without a log-in the log shows you in place of the name.
		Debug.Log(string.Format("Leaderboard: {0} {1}", IsLoggedIn ? userName : "you", Score));
	}
}
