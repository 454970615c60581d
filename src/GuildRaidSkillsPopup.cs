/*
 * Lists every guild raid skill setting from the server as a cell in a scrollable grid. The Awake,
 * Start and Update here hide the base versions with new and call them; Start also resizes the drag
 * collision box.
 */
using UnityEngine;
using System.Linq;

public class GuildRaidSkillsPopup : PopupPageContainer
{
    public GameObject skillCellPrefab;

    [SerializeField]
    private UIScrollView scrollView;

    [SerializeField]
    private UIGrid grid;

    [SerializeField]
    private SymeniaDragScrollView dragView;

    new protected void Awake()
    {   
		base.Awake ();
	}

    new protected void Start()
    {
        base.Start();
        dragView.resizeCollisionBox();
    }

    new protected void Update()
    {
        base.Update();
    }

    public int Srot(GuildRaidSkillSetting a, GuildRaidSkillSetting b)
    {
        return a.description.CompareTo(b.description);
    }

    /// <summary>
    /// Each call adds one cell per setting without removing earlier cells, then lays out the grid
    /// and scrolls back to the top.
    /// </summary>
    public void SetupPopup(int _currentDifficulty)
    {
        var settingList = ServerSettingManager.Instance.dict_AllGuildRaidSkillSetting.Values.ToList();
        foreach (var skillsetting in settingList)
        {
            AddCell(skillsetting);
        }
        grid.Reposition();
        scrollView.ResetPosition();

        scrollView.verticalScrollBar.value = 0;
    }

    public void AddCell(GuildRaidSkillSetting skillsetting)
    {
        var cellObj = Instantiate(skillCellPrefab) as GameObject;

        if (cellObj != null)
        {
            // The buff id is appended to the prefab instance's name, so each cell gets a distinct
            // name.
            cellObj.name += skillsetting.buff_ID;
            cellObj.transform.parent = grid.transform;
            cellObj.transform.localPosition = new Vector3(0,105f,0);
            cellObj.transform.localScale = Vector3.one;
            var cell = cellObj.GetComponent<GuildRaidSkillCell>();
            cell.SetData(skillsetting);
        }
    }
}
