/// <summary>
/// Key a locked clock tower stage asks for; the key sprite is "key" + (number + 1).
/// </summary>
public enum ClockTowerKeyType
{
}
