using UnityEngine;

/// <summary>
/// One seat of the co-op admission screen: the member's pet and name, and whether the member is
/// ready, still connecting or disconnected.
/// </summary>
public class AdmissionPet : MonoBehaviour
{
    public PetIconController_v2 icon;
    public UILabel nameLabel;
    public GameObject readyMark;
    public GameObject connectingMark;
    public GameObject disconnectMark;

    /// <summary>
    /// The user id of the member in this seat.
    /// </summary>
    public string who = string.Empty;

    public void Set(GameEngine_Pet.PetSerializedData_v2 pet)
    {
        icon.setupIcon(pet, PetIconController_v2.Mode.BattleIcon, false, false);
    }

    public void Set(string name)
    {
        nameLabel.text = name;
    }

    public void Ready()
    {
        ShowState(true, false, false);
    }

    public void Connecting()
    {
        ShowState(false, true, false);
    }

    public void Disconnect()
    {
        ShowState(false, false, true);
    }

    private void ShowState(bool ready, bool connecting, bool disconnected)
    {
        readyMark.SetActive(ready);
        connectingMark.SetActive(connecting);
        disconnectMark.SetActive(disconnected);
    }
}
