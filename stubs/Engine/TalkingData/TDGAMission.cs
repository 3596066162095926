// Stand-in for the TalkingData mission API: level begin, completion and failure, each call printed.
public static class TDGAMission
{
    public static void OnBegin(string missionId)
    {
        TalkingDataGA.Print("OnBegin", missionId);
    }

    public static void OnCompleted(string missionId)
    {
        TalkingDataGA.Print("OnCompleted", missionId);
    }

    public static void OnFailed(string missionId, string cause)
    {
        TalkingDataGA.Print("OnFailed", missionId, cause);
    }
}
