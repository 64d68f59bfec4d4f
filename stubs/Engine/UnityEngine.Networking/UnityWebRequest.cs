// Stands in for the Unity engine here: the UnityEngine.Networking namespace, imported by the game but unused (all requests go through WWW).
namespace UnityEngine.Networking
{
	public class UnityWebRequest { }
}
