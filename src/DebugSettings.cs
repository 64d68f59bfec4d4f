/*
 * Supplies level settings from debug UI widgets, reading the scrollbars, toggles and input fields
 * on every property read, so edits take effect on the next read. SkipChanged, PenaltyChanged and
 * InitialScoreChanged rewrite their field's text through ControlIntInput, which keeps those values
 * at 1 or more.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugSettings : LevelSettings
{
    public Scrollbar speedScroll, distScroll;
    public Toggle mortalToggle, accelerationToggle, whitesToggle, bindingToggle, longToggle, adaptiveToggle, skipNotesToggle;
    public InputField maxSkipNotes, penaltyRate, initialScore, maxScore;
    public Text speedValue, distValue;
    public Text soundNum;

    /// <summary>
    /// A nonzero value overrides the speed scrollbar in SpeedRatio; both ratio setters also copy
    /// the value into their label.
    /// </summary>
    [Range(0f, 1f)]
    public float fixedSpeed = 0;

    public override float SpeedRatio { get { return (fixedSpeed != 0) ? fixedSpeed : speedScroll.value; } set { speedScroll.value = value; speedValue.text = value.ToString(); } }
    public override float DistanceRatio { get { return distScroll.value; } set { distScroll.value = value; distValue.text = value.ToString(); } }

    public override bool IsLongAllowed { get { return longToggle.isOn; } }
    public override bool IsBindingAllowed { get { return bindingToggle.isOn; } }

    public override int MaxSkipNotes
    {
        get
        {
            int value = 0;
            // Text that doesn't parse gives 0, because TryParse sets the result to 0 on failure.
            Int32.TryParse(maxSkipNotes.text, out value);
            return value;
        }
        set { maxSkipNotes.text = value.ToString(); }
    }

    public override bool IsAccelerate { get { return accelerationToggle.isOn; } }

    public override bool IsWhitesAllowed { get { return whitesToggle.isOn; } }
    public override bool IsAdaptiveTempo { get { return adaptiveToggle.isOn; } }

    public override bool IsMortal
    {
        get
        {
            return mortalToggle.isOn;
        }
    }

    public override int MaxScore
    {
        get
        {
            // Text that doesn't parse keeps the starting 50.
            int resultScore;
            return Int32.TryParse(maxScore.text, out resultScore) ? resultScore : 50;
        }
    }

    public override int PenaltyRate
    {
        get
        {
            // As with MaxScore, text that doesn't parse keeps the starting 1.
            int value;
            return Int32.TryParse(penaltyRate.text, out value) ? value : 1;
        }
    }

    public override int InitScore
    {
        get
        {
            // The starting 1 is overwritten by TryParse, so text that doesn't parse gives 0 here,
            // not 1.
            int value = 1;
            Int32.TryParse(initialScore.text, out value);
            return value;
        }
    }

    public void SkipChanged()
    {
        maxSkipNotes.text = ControlIntInput(maxSkipNotes.text).ToString();
    }

    public void PenaltyChanged()
    {
        penaltyRate.text = ControlIntInput(penaltyRate.text).ToString();
    }

    public void InitialScoreChanged()
    {
        initialScore.text = ControlIntInput(initialScore.text).ToString();
    }

    public void UpdateDistanceBar()
    {
        // Holds the distance at 0.1 or more, going through DistanceRatio so that the label updates
        // too.
        if (distScroll.value < 0.1f)
            DistanceRatio = 0.1f;
    }

    public void MistakeSoundChanged()
    {
    }

    int ControlIntInput(string newValStr)
    {
        // Clamps to at least 1: "12" stays 12, while "-5", "0" and unparseable text all become 1.
        int newVal = 0;
        Int32.TryParse(newValStr, out newVal);
        if (newVal < 1) newVal = 1;
        return newVal;
    }
}
