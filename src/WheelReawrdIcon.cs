/*
 * Represents one reward slot on the wheel: it creates its reward icon child on first access,
 * toggles a highlight object and spawns a short-lived win effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class WheelReawrdIcon : MonoBehaviour
{

    private RewardIconController rewardIcon;

    public GameObject reawrdEffect;

    public GameObject selectedEffect;

    public RewardIconController GetRewardIcon {
        get { 
            if (rewardIcon == null) {
                // The icon is loaded from Resources and parented at this slot's origin; later
                // reads return the cached controller.
                GameObject iconObject = Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab") as GameObject, transform);
                iconObject.transform.localPosition = new Vector3 (0, 0, 0);
                rewardIcon = iconObject.GetComponent<RewardIconController>();
            }
            return rewardIcon;
        }
    }

    public void SetSelected(bool selected) {
        if (selectedEffect != null)
            selectedEffect.SetActive (selected); 

    }

    public void ShowRewardEffect() {
        if (reawrdEffect != null) {
            GameObject obj = Instantiate (reawrdEffect, transform);
            // Each call spawns its own copy, removed after one second, so repeated wins can
            // overlap.
            Destroy (obj, 1f);
        }
    }


}
