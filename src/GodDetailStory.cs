using SimpleJSON;

/// <summary>
/// The god's story panel: the same panel as a pet's, filled from the god's basic settings
/// (info_grade and info_background, the keys the pet settings use).
/// </summary>
public class GodDetailStory : PetDetailStory
{
    public override void Load(string godID)
    {
        JSONNode godNode = Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"]["pet_god_basic_info"][godID];
        this.petSerial = godNode["info_grade"] != null ? godNode["info_grade"].Value : null;
        this.petStory = godNode["info_background"] != null ? godNode["info_background"].Value : null;
        // Only null counts as no story, as for pets.
        hasStory = this.petStory != null;
        button.gameObject.SetActive(hasStory);
    }
}
