// Stands in for the Appodeal ad plug-in 2.0 (AppodealAds.Unity.Api.Appodeal, AppodealAds.Unity.Common listeners): ads of the initialised types show and close on a later frame.
using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
	public interface IInterstitialAdListener
	{
		void onInterstitialLoaded();
		void onInterstitialFailedToLoad();
		void onInterstitialShown();
		void onInterstitialClosed();
		void onInterstitialClicked();
	}

	public interface IRewardedVideoAdListener
	{
		void onRewardedVideoLoaded();
		void onRewardedVideoFailedToLoad();
		void onRewardedVideoShown();
		void onRewardedVideoFinished(int amount, string name);
		void onRewardedVideoClosed();
	}
}

namespace AppodealAds.Unity.Api
{
	public class Appodeal
	{
		public const int NONE = 0, INTERSTITIAL = 1, SKIPPABLE_VIDEO = 2, BANNER = 4, BANNER_BOTTOM = 8, BANNER_TOP = 16, REWARDED_VIDEO = 128, NON_SKIPPABLE_VIDEO = 128;
		static int types;
		static IInterstitialAdListener interstitial;
		static IRewardedVideoAdListener rewarded;

		static Appodeal() { EngineHost.Resetting += () => { types = 0; interstitial = null; rewarded = null; }; }

		public static void initialize(string appKey, int adTypes) { types |= adTypes; }
		public static void disableNetwork(string network) { }
		public static void setInterstitialCallbacks(IInterstitialAdListener listener) { interstitial = listener; }
		public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewarded = listener; }
		/// <summary>
		/// Here a type counts as loaded as soon as it is initialised, while the real plug-in
		/// reports loaded only after an ad has been fetched.
		/// </summary>
		public static bool isLoaded(int adTypes) => (types & adTypes) != 0;
		public static bool show(int adTypes) => show(adTypes, "default");

		public static bool show(int adTypes, string placement)
		{
			if (!isLoaded(adTypes)) return false;
			Console.WriteLine("Appodeal: show " + adTypes + " " + placement);
			var r = rewarded;
			var i = interstitial;
			// No ad is displayed here: on a later frame the listener gets shown, finished with 1
			// coins and closed, all at once.
			if ((types & adTypes & REWARDED_VIDEO) != 0)
				EngineHost.Later(() => { if (r == null) return; r.onRewardedVideoShown(); r.onRewardedVideoFinished(1, "coins"); r.onRewardedVideoClosed(); });
			else
				EngineHost.Later(() => { if (i == null) return; i.onInterstitialShown(); i.onInterstitialClosed(); });
			return true;
		}
	}
}
