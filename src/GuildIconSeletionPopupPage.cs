/*
 * Popup listing selectable guild icons. Start creates one cell per IconIds entry under the grid,
 * names it with its icon_id, sets its sprite and attaches a click listener. A click sends the
 * cell's name to OnSelectedIconId. IconIds must be assigned before Start runs, or the grid stays
 * empty.
 */
using UnityEngine;

public class GuildIconSeletionPopupPage : PopupPageContainer
{
    public GuildIconSeletionDelegate OnSelectedIconId;

    #region UI properties

    [SerializeField]
    private GameObject _iconCellPrefab;
    [SerializeField]
    private UIGrid _gridList;

    #endregion

    #region Data

    public SimpleJSON.JSONNode IconIds = null;

    #endregion

    #region Delegate

    public delegate void GuildIconSeletionDelegate(string selectedIconId);

    #endregion
    // Use this for initialization
    protected void Start()
    {
        base.Start();

        TitleLabel.text = "選擇公會頭像";

        if(IconIds != null)
        {
            foreach(SimpleJSON.JSONNode valueItem in IconIds.AsArray)
            {
                GameObject obj = GameObject.Instantiate(_iconCellPrefab);
                // The object's name carries the icon id that IconDidSelect reads back from the
                // clicked GameObject.
                obj.name = valueItem["icon_id"].Value;
                obj.transform.parent = _gridList.gameObject.transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;

                UI2DSprite spriteIcon = obj.GetComponentInChildren<UI2DSprite>();
                if(spriteIcon != null)
                {
                    spriteIcon.sprite2D = AssetsManager.CreateGuildIconSpriteWithGuildIconId(valueItem["icon_id"].Value);
                }

                UIEventListener objListener = obj.AddComponent<UIEventListener>();
                objListener.onClick += IconDidSelect;
            }
        }
        // Runs even when IconIds is null, so an empty grid is still shown and laid out.
        _gridList.gameObject.SetActive(true);
        _gridList.Reposition();
    }

    protected void Update()
    {
        base.Update();
    }

    public void IconDidSelect(GameObject go)
    {
        Utility.Log("Guild icon id: " + go.name);
        if(OnSelectedIconId != null)
        {
            // Nothing is sent when no handler is set; the popup does not close itself here.
            OnSelectedIconId(go.name);
        }
    }
}
