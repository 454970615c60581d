using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists a pet's bonds: one KizunaPopupDetail per partner, stacked downward in the scroll view.
/// </summary>
public class KizunaPopup : PopupPageContainer
{
    [HeaderAttribute("Components")]
    public Transform group;
    public UIScrollView viewer;
    public UILabel emptyLabel;

    [HeaderAttribute("Prefabs")]
    public GameObject prefabDetail;

    /// <summary>
    /// Vertical distance between two bond entries.
    /// </summary>
    public float detailHeight = 300f;

    public List<KizunaPopupDetail> details = new List<KizunaPopupDetail>();

    /// <summary>
    /// Rebuilds the list for the pet; partners missing from the pet settings are skipped.
    /// </summary>
    public void SetMe(string petID)
    {
        Utility.DestroyChildren(group);
        details.Clear();

        Kizuna kizuna = KizunaManager.Get(petID);
        float height = 0;
        if (kizuna != null)
        {
            foreach (KeyValuePair<string, Kizuna.Pair> pair in kizuna.pairs)
            {
                if (!ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(pair.Key))
                    continue;

                GameObject obj = Instantiate(prefabDetail) as GameObject;
                obj.transform.parent = group;
                obj.transform.Reset();
                obj.transform.localPosition = new Vector3(0, height, 0);

                KizunaPopupDetail detail = obj.GetComponent<KizunaPopupDetail>();
                detail.popup = this;
                detail.Set(ServerSettingManager.Instance.dict_AllPetBaseInfo[pair.Key], pair.Value);
                details.Add(detail);

                height -= detailHeight;
            }
        }

        if (emptyLabel != null)
            emptyLabel.gameObject.SetActive(details.Count == 0);

        viewer.ResetPosition();
    }
}
