/*
 * Declares the gameplay settings a level reads as abstract properties; only SpeedRatio,
 * DistanceRatio and MaxSkipNotes have setters, so only these three can be changed through this
 * type, and the rest are read-only.
 */
using UnityEngine;

/// <summary>
/// Gameplay settings a level reads; DebugSettings and EditorBasedSettings supply them.
/// </summary>
public abstract class LevelSettings : MonoBehaviour
{
	public abstract float SpeedRatio { get; set; }
	public abstract float DistanceRatio { get; set; }
	public abstract bool IsLongAllowed { get; }
	public abstract bool IsBindingAllowed { get; }
	public abstract int MaxSkipNotes { get; set; }
	public abstract bool IsAccelerate { get; }
	public abstract bool IsWhitesAllowed { get; }
	public abstract bool IsAdaptiveTempo { get; }
	public abstract bool IsMortal { get; }
	public abstract int MaxScore { get; }
	public abstract int PenaltyRate { get; }
	public abstract int InitScore { get; }
}
