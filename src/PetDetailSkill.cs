/*
 * Shows one pet skill at a time: icon, name, cleaned description, cooldown and level, and the swap
 * button steps through the skills list. Show(int) checks an index and records it in Idx, while
 * Next moves forward past null entries and wraps to 0. With hiddenMode on, which is the default,
 * or with a null skill, the text becomes question marks and both buttons are hidden. After each
 * display, a delayed check decides whether the description collider is enabled.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using BoxCollider = UnityEngine.BoxCollider;

using PetSkillInfo = GameEngine_Pet.Skill.SkillInfo_v2;

// 寵物屬性面板 / 技能

public abstract class PetDetailSkill : UnityEngine.MonoBehaviour
{
    public UITexture icon;
    public UILabel name;
    public UILabel desc;
    public UILabel cd;
    public UILabel level;
    public UIScrollView view;
    public UIScrollBar bar;
    public BoxCollider descArea;
    public UIButton buttonDetail;
    public UIButton buttonSwap;

    public int Idx = 0;
    public bool hiddenMode = true;
    /// <summary>
    /// Entries may be null; Show(int) refuses them and Next skips past them.
    /// </summary>
    public List<PetSkillInfo> skills = new List<PetSkillInfo>();

    // 詳細說明
    public void OnClick_QMark()
    {
    }

    // 與下一個技能說明交換 (若是空技能則跳過)
    public void OnClick_Swap()
    {
        Next();
    }

    public void Hide()
    {
        const string notReveal = "????????????";

        this.name.text = "?????";
        this.desc.text = notReveal;
        this.cd.text = "?";
        this.level.text = "?";
        this.buttonDetail.gameObject.SetActive(false);
        this.buttonSwap.gameObject.SetActive(false);

        if (this.gameObject.activeInHierarchy)
        {
            // Coroutines cannot start on an inactive object, so the area check is skipped while
            // hidden in the hierarchy.
            StartCoroutine(Utility.Delay(0.2f, CheckArea));
        }

        return;
    }

    public void Show(PetSkillInfo skill)
    {
        if (skill == null)
        {
            this.icon.mainTexture = null;
        }
        else
        {
            this.icon.mainTexture = AssetsManager.CreateSkillIconTextureWithIconId(skill.IconId);
        }

        // The icon is assigned before this check, so hidden mode still shows the real skill icon.
        if (skill == null || this.hiddenMode)
        {
            this.Hide();
            return;
        }

        this.name.text = skill.Name;
        // A null description becomes empty before BBCode and newline cleanup.
        this.desc.text = (skill.Description ?? string.Empty).RemoveBBCode().ReplaceNewLine().Trim();
        this.cd.text = skill.cd.ToString();
        this.level.text = skill.lv.ToString("0");
        this.buttonDetail.gameObject.SetActive(true);
        // Swap is offered only when the list has more than one entry, counting null entries.
        this.buttonSwap.gameObject.SetActive(this.skills.Count > 1);

        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(Utility.Delay(0.2f, CheckArea));
        }

        return;
    }

    // 顯示第幾個技能說明
    public bool Show(int idx)
    {
        if (idx < skills.Count && skills[idx] != null)
        {
            Show(skills[idx]);
            Idx = idx;
            return true;
        }

        return false;
    }

    // 下一個技能 (若是空技能則跳過)
    public void Next()
    {
        // Trace with 3 entries, Idx 0 and skills[1] null: Show(1) fails, Show(2) succeeds and Idx
        // stays 2. From 2, Show(3) fails and Idx 3 ends the loop.
        while (!Show(++Idx) && Idx < skills.Count)
            ;

        if (Idx >= skills.Count)
        {
            Idx = 0;
            Show(0);
        }
    }

    // 若文字沒超過顯示區域, 就要把捲軸關掉
    private void CheckArea()
    {
        // Visible height is the clip region height minus the soft edge at top and bottom.
        var height = view.panel.finalClipRegion.w - view.panel.clipSoftness.y * 2f;

        // The collider is enabled only when the printed text is taller than the visible height.
        descArea.enabled = desc.printedSize.y.CompareTo(height) > 0;
    }
}
