using System.Collections.Generic;

/// <summary>
/// The god's voice button: plays the god's summon and skill clips in turn.
/// </summary>
public class GodDetailVoice : PetDetailVoice
{
    protected override IEnumerable<string> GetPaths(string godID)
    {
        yield return SoundManger.Instance.GodSummonVoicePath(godID);
        yield return SoundManger.Instance.PetSkillVoicePath(godID);
    }
}
