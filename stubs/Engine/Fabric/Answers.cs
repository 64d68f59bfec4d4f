// Stands in for Fabric Answers (Fabric.Answers.Answers): prints each logged event.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
	public class Answers : MonoBehaviour
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null) => Log("Custom", customAttributes, eventName);
		public static void LogInvite(string method = null, Dictionary<string, object> customAttributes = null) => Log("Invite", customAttributes, method);
		public static void LogLevelEnd(string level = null, double? score = null, bool? success = null, Dictionary<string, object> customAttributes = null) => Log("LevelEnd", customAttributes, level, score, success);
		public static void LogLevelStart(string level = null, Dictionary<string, object> customAttributes = null) => Log("LevelStart", customAttributes, level);
		public static void LogLogin(string method = null, bool? success = null, Dictionary<string, object> customAttributes = null) => Log("Login", customAttributes, method, success);
		public static void LogRating(int? rating = null, string contentName = null, string contentType = null, string contentId = null, Dictionary<string, object> customAttributes = null) => Log("Rating", customAttributes, rating, contentName, contentType, contentId);
		public static void LogShare(string method = null, string contentName = null, string contentType = null, string contentId = null, Dictionary<string, object> customAttributes = null) => Log("Share", customAttributes, method, contentName, contentType, contentId);

		/// <summary>
		/// This stub only prints to standard output; Fabric Answers sends the event to its service.
		/// </summary>
		static void Log(string name, Dictionary<string, object> attributes, params object[] args)
			=> Console.WriteLine("Answers: " + name + " " + string.Join(" ", args.Where(a => a != null)) + (attributes == null ? "" : " {" + string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value)) + "}"));
	}
}
