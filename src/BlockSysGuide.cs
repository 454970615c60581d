/// <summary>
/// A game system that is still locked for the player (see GameSystemBlocker): the tip shown when
/// it is tapped, whether its unlock was just shown, and whether the player has since opened it.
/// </summary>
public class BlockSysGuide
{
	public string Tips = string.Empty;
	public bool JustCompleted;
	public bool UserCheckedOut;
}
