/*
 * Fills a popup showing one bond's levels for a pet. Set reparents and configures the pet icon,
 * writes the bond name, rebuilds one line per level under group, ticks the levels the owned pet
 * passes, and shows the reached and maximum level counts. Start fixes the scroll panel's layout
 * once anchors have been applied.
 */
using UnityEngine;
using SimpleJSON;

public class KizunaPopupDetail : MonoBehaviour
{
    [HeaderAttribute("Components")]
    public UIPanel panel;
    public Transform iconPoint;
    public GameObject icon;
    public UILabel title;
    public UILabel levelCur;
    public UILabel levelMax;
    public Transform group;
    public UIScrollView viewer;
    public UIScrollBar viewBar;

    [HeaderAttribute("Prefabs")]
    public GameObject prefabLine;

    public KizunaPopup popup = null;

    public GameEngine_Pet.CharacterBaseInfo_v2 info = null;
    public Kizuna.Pair dat = null;

    /// <summary>
    /// Applies the anchors once and then removes them so the scroll panel's layout stays fixed
    /// afterwards.
    /// </summary>
    void Start()
    {
        viewer.panel.UpdateAnchors();
        viewer.panel.SetAnchor((Transform)null);
    }

    /// <summary>
    /// Both arguments are stored on the component before building, and the icon object is moved
    /// under iconPoint each time.
    /// </summary>
    public void Set(GameEngine_Pet.CharacterBaseInfo_v2 info, Kizuna.Pair dat)
    {
        this.info = info;
        this.dat = dat;

        var now = MainGameController.RunningGame.playerInfo;
        var pet = now.PetIdMap;
        string key = info.pet_id;
        
        //icon
        icon.transform.parent = iconPoint;
        icon.transform.localPosition = Vector3.zero;
        icon.transform.localScale = Vector3.one * 1.2f;
        icon.transform.localRotation = Quaternion.identity;

        var iconctrl = icon.GetComponent<PetIconController_v2>();
        // Uses the PetKizunaNonSummon mode when the pet has no serialized data or no valid star data.
        iconctrl.setupIcon(info, info.SerialPetData == null || info.SerialPetData.starData.ID < 0 ? PetIconController_v2.Mode.PetKizunaNonSummon : 0, false, false, false);
        iconctrl.nonSummonModeContainer.gameObject.SetActive(false);
        iconctrl._isInUseLabel.gameObject.SetActive(false);

        Utility.AddRenderOrder(icon, 270, true);

        //title
        title.text = dat.name;

        //lines
        Utility.DestroyChildren(group);

        // Without the pet in PetIdMap no line is active and the current level shows 0.
        bool has = pet.ContainsKey(key);

        int len = dat.values.Count;
        float height = 0;
        int curLev = -1;
        // Lines are stacked 40 units apart downward, so line i sits at y = -40 × i.
        for (int i = 0; i < len; i++)
        {
            GameObject line = Instantiate(prefabLine) as GameObject;
            line.transform.parent = group;
            line.transform.Reset();
            line.transform.localPosition = new Vector3(0, height, 0);

            Utility.AddRenderOrder(line, 100, true);

            bool isActive = false;
            if (has)
            {
                var p = now.PetList[pet[key]];
                // Requirements are checked against this pet's own data, and curLev ends at the
                // last passing index.
                isActive = dat.require.IsPass(p, dat.values[i].require);
                if (isActive)
                {
                    curLev = i;
                }
            }

            var bonus = line.transform.FindHiddenComponent<UISprite>("Bonus");
            var desc = line.transform.FindHiddenComponent<UILabel>("Desc");

            bonus.spriteName = isActive ? "tick" : "wait";
            // Text is built without GetDesc's colour tags; the label colour marks active lines
            // instead.
            desc.text = dat.GetDesc(i);
            desc.color = isActive ? Color.black : Color.gray;

            height -= 40;
        }

        // Example: three levels with indices 0 and 1 passing shows 2 of 3.
        levelCur.text = (curLev + 1).ToString();
        levelMax.text = len.ToString();

        viewer.panel.depth = 230;
        viewer.panel.sortingOrder = 230;

        // Resets the scroll position so the list starts at the top edge.
        viewBar.value = 0;
        viewBar.ForceUpdate();
    }
}
