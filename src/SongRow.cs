using System.IO;

/// <summary>
/// One song of the song list. EnvName is the environment bundle's file name taken from EnvUrl,
/// or the scene name when the song has no environment URL.
/// </summary>
public class SongRow
{
	public string Name { get; set; }
	public string Author { get; set; }
	public int Chapter { get; set; }
	public int Number { get; set; }
	public int Id { get; set; }
	public bool Locked { get; set; }
	public int UnlockPrice { get; set; }
	public int DownloadPrice { get; set; }
	public string URL { get; set; }
	public string EnvUrl { get; set; }
	public string PreviewURL { get; set; }
	public string SceneName { get; set; }

	public string EnvName {
		get {
			string name = Path.GetFileName(EnvUrl);
			return string.IsNullOrEmpty(name) ? SceneName ?? string.Empty : name;
		}
	}
}
