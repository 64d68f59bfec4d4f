/*
 * Supplies level settings from inspector-serialized fields and returns each value as stored;
 * unlike DebugSettings, nothing is parsed or clamped. Only SpeedRatio, DistanceRatio and
 * MaxSkipNotes can be written at run time, and the initial values here act as the defaults for a
 * newly added component.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorBasedSettings : LevelSettings
{
    [SerializeField]
    bool isAccelerate = false;

    [SerializeField]
    float speedRatio = 0.3f;

    [SerializeField] float distRatio = 0.4f;
    [SerializeField] int penaltyRate = 20;

    [SerializeField] int maxSkipNotes = 8;
    [SerializeField] int maxScore = 10;
    [SerializeField] int initScore = 1;

    [SerializeField] bool isLongAllow = true;
    [SerializeField] bool isWhitesAllow = true;
    [SerializeField] bool isAdaptiveAllow = true;
    [SerializeField] bool isBindAllow = true;
    [SerializeField] bool isMortal = true;

    /// <summary>
    /// Here the ratios are plain fields, with no fixed-speed override and no label to update.
    /// </summary>
    public override float SpeedRatio { get { return speedRatio; } set { speedRatio = value; } }

    public override int PenaltyRate { get { return penaltyRate; } }
    public override float DistanceRatio { get { return distRatio; } set { distRatio = value; } }

    public override bool IsLongAllowed { get { return isLongAllow; } }
    public override bool IsBindingAllowed { get { return isBindAllow; } }
    public override bool IsWhitesAllowed { get { return isWhitesAllow; } }
    public override bool IsAdaptiveTempo { get { return isAdaptiveAllow; } }
    public override bool IsMortal { get { return isMortal; } }
    public override bool IsAccelerate { get { return isAccelerate; } }

    public override int MaxSkipNotes { get { return maxSkipNotes; } set { maxSkipNotes = value; } }
    public override int MaxScore { get { return maxScore; } }
    public override int InitScore { get { return initScore; } }
}
