/// <summary>
/// The main page decoration (prop) the player has chosen; its id names the background pages load.
/// </summary>
public static class MainTempPropController
{
	public static int SelectedId { get; set; }
}
