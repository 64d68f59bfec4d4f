// Stands in for the Facebook SDK for Unity's result types, a sign-in and sharing service that is not rebuilt here.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IGraphResult : IResult { }

	internal sealed class Result : ILoginResult, IShareResult, IAppRequestResult, IGraphResult
	{
		public Result(string error, IDictionary<string, object> dict = null)
		{
			Error = error;
			ResultDictionary = dict ?? new Dictionary<string, object>();
		}

		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public bool Cancelled { get { return false; } }
	}
}
