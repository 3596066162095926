/// <summary>
/// Turns individual bits of the local player's Flag into booleans for UI tips. Each getter reads
/// Player.Mine.Flag afresh, so results follow its latest value. For example, Flag = 6 sets bits 2
/// and 4 but not bit 1, so ShowChatTip is true and ShowBubble is true.
/// </summary>
public class FlagHelper
{
    public static bool ShowChatTip
    {
        get
        {
            ulong flags = Player.Mine.Flag;
            return (flags & 2ul) > 0 || (flags & 4ul) != 0;
        }
    }
    public static bool ShowBubble
    {
        get
        {
            ulong flags = Player.Mine.Flag;
            // This bit is read inverted: bit 1 set means no bubble.
            return (flags & 1ul) == 0;
        }
    }

    public static bool NewTaskTip
    {
        get
        {
            ulong flags = Player.Mine.Flag;
            return (flags & 16ul) != 0;
        }
    }

    public static bool NewNoticeTip
    {
        get
        {
            ulong flags = Player.Mine.Flag;
            return (flags & 8ul) != 0;
        }
    }

    public static bool NewRewardTip
    {
        get
        {
            ulong flags = Player.Mine.Flag;
            return (flags & 32ul) != 0;
        }
    }
}
