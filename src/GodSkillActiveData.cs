/// <summary>
/// Groups a god's level with its active, passive and resonance skill levels as four public
/// integers, which the constructor sets in that order.
/// </summary>
public class GodSkillActiveData
{
    public int godLevel;
    public int activeSkillLevel;
    public int passiveSkillLevel;
    public int resonanceSkillLevel;

    public GodSkillActiveData(int godLevel, int activeSkillLevel, int passiveSkillLevel, int resonanceSkillLevel)
    {
        this.godLevel = godLevel;
        this.activeSkillLevel = activeSkillLevel;
        this.passiveSkillLevel = passiveSkillLevel;
        this.resonanceSkillLevel = resonanceSkillLevel;
    }
}
