// Stands in for the game's song server: serves the files under www/ by URL path (settings, song list, song bundles).
using System;
using System.IO;
using System.Net;
using System.Threading;

public class SongServer
{
	readonly string root;
	HttpListener listener;

	public SongServer(string root = null) { this.root = root ?? FindRoot(); }

	public static void Main(string[] args)
	{
		var server = new SongServer();
		server.Start(args.Length > 0 ? int.Parse(args[0]) : 8085);
		Thread.Sleep(Timeout.Infinite);
	}

	static string FindRoot()
	{
		for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			foreach (var p in new[] { "www", "stubs/SongServer/www" })
				if (Directory.Exists(Path.Combine(d.FullName, p))) return Path.Combine(d.FullName, p);
		return "www";
	}

	public void Start(int port)
	{
		listener = new HttpListener();
		listener.Prefixes.Add("http://+:" + port + "/");
		listener.Start();
		Console.WriteLine("SongServer: serving " + root + " on port " + port);
		var l = listener;
		new Thread(() => Serve(l)) { IsBackground = true }.Start();
	}

	public void Stop() { listener.Close(); }

	void Serve(HttpListener l)
	{
		while (true)
		{
			HttpListenerContext c;
			try { c = l.GetContext(); } catch (Exception) { return; }
			var file = Path.Combine(root, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
			c.Response.StatusCode = File.Exists(file) ? 200 : 404;
			Console.WriteLine("SongServer: " + c.Request.HttpMethod + " " + c.Request.Url + " " + c.Response.StatusCode);
			try
			{
				if (c.Response.StatusCode == 200)
				{
					var bytes = File.ReadAllBytes(file);
					c.Response.ContentLength64 = bytes.Length;
					c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				c.Response.Close();
			}
			catch (Exception e) { Console.WriteLine("SongServer: " + e.Message); }
		}
	}
}
