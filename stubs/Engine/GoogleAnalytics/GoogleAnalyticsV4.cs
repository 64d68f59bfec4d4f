// Stands in for the Google Analytics v4 plug-in (GoogleAnalyticsV4, AppViewHitBuilder, EventHitBuilder): prints each hit.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	/// <summary>
	/// Sessions are only printed here, while the plug-in starts and stops real tracking sessions.
	/// </summary>
	public void StartSession() => Console.WriteLine("GoogleAnalytics: StartSession");
	public void StopSession() => Console.WriteLine("GoogleAnalytics: StopSession");
	public void LogScreen(AppViewHitBuilder builder) => Console.WriteLine("GoogleAnalytics: LogScreen " + builder.screenName);
	public void LogEvent(EventHitBuilder builder) => Console.WriteLine("GoogleAnalytics: LogEvent " + builder.category + " " + builder.action + " " + builder.label + " " + builder.value);
}

public abstract class HitBuilder<T> { }

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	internal string screenName;
	public AppViewHitBuilder SetScreenName(string screenName) { this.screenName = screenName; return this; }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	internal string category, action, label;
	internal long value;
	public EventHitBuilder SetEventCategory(string eventCategory) { category = eventCategory; return this; }
	public EventHitBuilder SetEventAction(string eventAction) { action = eventAction; return this; }
	public EventHitBuilder SetEventLabel(string eventLabel) { label = eventLabel; return this; }
	public EventHitBuilder SetEventValue(long eventValue) { value = eventValue; return this; }
}
