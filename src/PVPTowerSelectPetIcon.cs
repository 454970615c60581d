/*
 * Holds a pet slot that is either empty or shows one pet. The pet icon is created once in Awake
 * and stays hidden until Setup passes a pet. Clicks go to the callback from the latest Setup call.
 */
using UnityEngine;
using System;

public class PVPTowerSelectPetIcon : MonoBehaviour
{
    public PetIconController_v2 petIconPrefab;
    private PetIconController_v2 petIcon;
    private System.Action OnIconClicked;

    void Awake()
    {
        if (petIconPrefab != null)
        {
            petIcon = GameObject.Instantiate<PetIconController_v2>(petIconPrefab, transform);
            petIcon.setDepth(2);
            petIcon.gameObject.SetActive(false);
            // The lambda reads the field at click time, so a later Setup replaces the callback
            // without rewiring the icon.
            petIcon._iconClicked = (icon) => 
            {
                if (OnIconClicked != null)
                {
                    OnIconClicked();
                }
            };
        }
    }

    public void Setup(GameEngine_Pet.PetSerializedData_v2 pet, System.Action onPetIconClicked)
    {
        OnIconClicked = onPetIconClicked;
        if (pet != null)
        {
            petIcon.gameObject.SetActive(true);
            petIcon.setupIcon(pet, PetIconController_v2.Mode.BattleResult, false, true, false);
        }
        else
        {
            petIcon.gameObject.SetActive(false);
        }
    }
}
