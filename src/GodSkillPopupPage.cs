/*
 * Fills a popup's grid with skill entries for one god. SetSkillData destroys any entries built
 * earlier, then creates at most two new ones: one for the first active skill and one for the
 * passive skill. Each entry is parented under the grid, and the grid is then repositioned. Every
 * entry gets ShowSkillAllDetail as its callback, which opens a separate detail popup and hands it
 * the stored god data.
 */
using UnityEngine;
using System.Collections.Generic;

public class GodSkillPopupPage : PopupPageContainer
{
    [SerializeField] protected UIGrid m_MainGrid;
    [SerializeField] protected GameObject m_SkillElePref;

    private List<SkillElement> _eleList;
    private GameEngine_Pet.GodSerializedData _godData;

    private SkillElement createElement()
    {
        GameObject pageObj = Instantiate(m_SkillElePref);
        return pageObj.GetComponent<SkillElement>();
    }

    /// <summary>
    /// Wires the detail callback and parents the entry under the grid with the grid's scale and a
    /// zero local position, so that the grid's Reposition lays it out. It also records the entry in
    /// _eleList, which lets the next SetSkillData call destroy it.
    /// </summary>
    private void addElement(ref SkillElement element)
    {
        element.showAllLevelSkillDetail = this.ShowSkillAllDetail;
        element.transform.parent = m_MainGrid.transform;
        element.transform.localScale = m_MainGrid.transform.localScale;
        element.transform.localPosition = Vector3.zero;

        _eleList.Add(element);
    }

    // Use this for initialization
    protected void Start ()
    {
        base.Start();
        TitleLabel.text = Localization.Get("skill");
    }
    
    // Update is called once per frame
    protected void Update ()
    {

    }

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }

    public void SetSkillData(GameEngine_Pet.GodSerializedData godData)
    {
        _godData = godData;
        
        if (_eleList == null)
            _eleList = new List<SkillElement>();

        foreach (SkillElement ele in _eleList)
        {
            Destroy(ele.gameObject);
        }
        _eleList.Clear();
        
        // Only the first active skill is shown. A god with no active skills and no passive skill
        // leaves the grid empty.
        if (godData.ActiveSkills.Count > 0)
        {
            SkillElement bufferEle = createElement();
            bufferEle.SetupSkillElement(godData.ActiveSkills[0], null, false);
            addElement(ref bufferEle);
        }
        
        if (godData.PassiveSkill != null)
        {
            SkillElement bufferEle = createElement();
            bufferEle.SetupSkillElement(godData.PassiveSkill, null, false);
            addElement(ref bufferEle);
        }
        m_MainGrid.Reposition();
    }

    public void ShowSkillAllDetail()
    {
        GameObject skillDetailPage = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/common/SkillDetailPopup") as GameObject);
        SkillDetailPopupPage skDetail = skillDetailPage.GetComponent<SkillDetailPopupPage>();
        skDetail.SetGodData(_godData);
    }
}
