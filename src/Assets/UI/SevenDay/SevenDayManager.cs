/*
 * Singleton that holds the seven-day popup reference and the daily-bonus status as plain settable
 * properties; nothing in this class reads or updates them.
 */
using UnityEngine;

public class SevenDayManager : BaseClasses.Singleton<SevenDayManager>
{
    public SevenDayPopup Popup;
    private SevenDayData BonusData;

    public bool IsDailyBonusComplete { get; set; }
    public DailyBonusState NextState { get; set; }
    public int NextStateTotal { get; set; }
    public int NextStateComplete { get; set; }
    public double NextStateEndsAt { get; set; }
    public bool IsActive { get; set; }
    public bool IsInitialized { get; set; }
}
