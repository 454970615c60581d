/// <summary>
/// Draws for the battle core from the battle's random table, so that draws replay with the table.
/// </summary>
public class CoreGameDrawHelper
{
	protected RandomTable table;

	public CoreGameDrawHelper(RandomTable table)
	{
		this.table = table;
	}
}
