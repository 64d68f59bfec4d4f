using DG.Tweening;

public static class TweenerHelper
{
	/// <summary>
	/// Kills the tween if it exists and is still active; null is allowed.
	/// </summary>
	public static void KillSafe(this Tween t) {
		if (t != null && t.IsActive())
			t.Kill();
	}
}
