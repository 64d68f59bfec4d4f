// Stands in for the AppsFlyer 4.x plug-in (AppsFlyer): prints the keys it is given.
using System;
using UnityEngine;

public class AppsFlyer : MonoBehaviour
{
	public static void setAppsFlyerKey(string key) => Console.WriteLine("AppsFlyer: setAppsFlyerKey " + key);
	public static void setAppID(string appleAppId) => Console.WriteLine("AppsFlyer: setAppID " + appleAppId);
}
