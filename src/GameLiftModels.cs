/*
 * Plain data types for hall-of-fame results: serializable entries and weekly and all-time lists
 * for JSON, plus records for a monitored controller's best score and a submission outcome.
 */
using System;
using System.Collections.Generic;

[System.Serializable]
public class HallOfFameEntry
{
    public string name;
    public int score;
}

[System.Serializable]
public class HallOfFameResponse
{
    public List<HallOfFameEntry> weekly;
    public List<HallOfFameEntry> allTime;
    public string message;
}

public class HofMonitoredController
{
    public int ControllerKey;
    public int BestScore;
    public bool WasNotified;
    public string Name;
}



public class PossiblySubmitToHofResponse
{
    public HofType EnterType;
    public int Rank;
    public HallOfFameResponse HofData;
}
