/// <summary>
/// How the battle brings a pet onto the field: whether its position is updated and how its skills
/// are initialised.
/// </summary>
public class GeneratePetOption
{
	public enum GenOption
	{
		NO_POSITION_UPDATE,
	}

	public enum ActiveOption
	{
		INITIALIZE_JUST_ONCE,
		INITIALIZE_NO_SKILL_REACTIVE,
	}

	public GenOption genOption;
	public ActiveOption activeOption;
}
