/// <summary>
/// Hardware kinds; Unknown is 0, the default for an unset value.
/// </summary>
public enum HardwardType
{
    Unknown=0,
    Realtek = 1,
    JieLi= 2
}
