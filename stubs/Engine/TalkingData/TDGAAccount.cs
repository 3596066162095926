// Stand-in for the TalkingData account API: the player's account and its attributes, each call printed.
public enum AccountType
{
    /// <summary>
    /// Only REGISTERED here; the TalkingData SDK's AccountType also has others, such as ANONYMOUS.
    /// </summary>
    REGISTERED
}

public enum Gender
{
    UNKNOW
}

public class TDGAAccount
{
    public static TDGAAccount SetAccount(string accountId)
    {
        TalkingDataGA.Print("SetAccount", accountId);
        return new TDGAAccount();
    }

    public void SetAccountType(AccountType type)
    {
        TalkingDataGA.Print("SetAccountType", type);
    }

    public void SetAccountName(string name)
    {
        TalkingDataGA.Print("SetAccountName", name);
    }

    public void SetAge(int age)
    {
        TalkingDataGA.Print("SetAge", age);
    }

    public void SetGameServer(string server)
    {
        TalkingDataGA.Print("SetGameServer", server);
    }

    public void SetGender(Gender gender)
    {
        TalkingDataGA.Print("SetGender", gender);
    }

    public void SetLevel(int level)
    {
        TalkingDataGA.Print("SetLevel", level);
    }
}
