/*
 * Fills in one restriction row, an icon plus a text label, from either a pet restriction or a
 * required team pet.
 */
using UnityEngine;
using GameEngine_Battle;
using GameEngine_Pet;

public class PetRestrictionDescription : MonoBehaviour {
    public PetRestrictionIcon icon;
    public UILabel label;

    void Start()
    {

    }

    void Update()
    {
    }

    public void setRestriction(PetRestriction restriction)
    {
        icon.setRestriction(restriction);
        label.text = restriction.ToString();
    }

    public void setTeamRestriction(string petId)
    {
        icon.setTeamRestriction();
        // The pet's configured name replaces "{0}" in the localized template.
        label.text = Localization.Get("forceUsePet").Replace("{0}", PetConfigDataHelper.toPetConfig(petId).Name);
    }

}
