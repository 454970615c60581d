/*
 * Builds and drives a chat template picker with paged grids of preset message buttons and emoji
 * buttons. Each page is a UIGrid placed one container width from the previous one inside a
 * center-on-child scroller. Start calls getTemplate to build and count every page; showTemplate
 * then picks the visible mode and refreshes the page buttons. nextPage, prePage and the scrollers'
 * onCenter callback keep a separate current page per mode, and moveTo centers and scales that
 * page. isDrag is shared by drags, page moves and clicks, so cell clicks are ignored while
 * anything moves; accepted clicks forward the cell text through OnSendMessage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatTemplateDisplayController : MonoBehaviour
{
    public delegate void SendTemplateDelegate(string msg);

    /// <summary>
    /// Receives the text of the clicked cell. With no handler set, a click only plays its sound.
    /// </summary>
    public SendTemplateDelegate OnSendMessage;
    public enum TemplateMode
    {
        PresetMsg,
        Emoji,
    }
    /// <summary>
    /// Holds PresetMsg, the enum's first value, until showTemplate sets it, so the moveTo started
    /// from getTemplate works on the preset pages.
    /// </summary>
    protected TemplateMode mode;

    /// <summary>
    /// Battle mode changes several things. Both containers stay visible, and the emojis go into one
    /// vertical list. Preset grids are raised by half the emoji container height, and updateBtn
    /// counts preset pages for both modes.
    /// </summary>
    public bool isBattleMode;

    [SerializeField]
    private UIWidget container;
    [SerializeField]
    private UIWidget emojiContainer;

    public UIWidget bottom;


    [SerializeField]
    private GameObject btn_next;
    [SerializeField]
    private GameObject btn_pre;

    /// <summary>
    /// Filled by getTemplate in page order, so a grid's index in its list is its page number.
    /// </summary>
    [SerializeField]
    protected List<UIGrid> gridList;
    [SerializeField]
    protected List<UIGrid> emojiGridList;

    /// <summary>
    /// Holds every created cell in creation order, including the padding emoji cells that are
    /// inactive.
    /// </summary>
    protected List<ChatTemplateDisplayButton> chatCellList = new List<ChatTemplateDisplayButton>();
    protected List<ChatTemplateDisplayButton> emojiCellList = new List<ChatTemplateDisplayButton>();

    [SerializeField]
    private UIScrollView battleEmojiScrollView;
    [SerializeField]
    private UIScrollView presetMsgScrollView;
    [SerializeField]
    private UIScrollView normalEmojiScrollView;

    [SerializeField]
    private UICenterOnChild msgScrollGrid;
    [SerializeField]
    private UICenterOnChild emojiScrollGrid;

    [SerializeField]
    private GameObject ChartTamplateButtonPrefab;
    [SerializeField]
    private GameObject EmojiTamplateButtonPrefab;

    [SerializeField]
    private UILabel lb_templateAlert;

    /// <summary>
    /// Its sprite list decides how many emoji cells exist, as well as each cell's sprite and text.
    /// </summary>
    public UIAtlas emojiAtlas;



    /// <summary>
    /// Six preset cells per page, laid out two per line, so 18 templates make 3 pages.
    /// </summary>
    const int pageTemplateCount = 6;
    /// <summary>
    /// Twenty-one emoji cells per page, laid out seven per line.
    /// </summary>
    private int pageTemplateCountEmoji = 21;

    /// <summary>
    /// Incremented once for every grid getTemplate creates, so each equals the number of grids in
    /// its mode.
    /// </summary>
    private int pageCountMsg;      // 總頁數
    private int pageCountEmoji;    // 總頁數

    /// <summary>
    /// Zero-based index into gridList or emojiGridList. The page buttons change it, and so does the
    /// onCenter callback when a drag settles on a page.
    /// </summary>
    private int curMsgPage;       // 目前在哪一頁
    private int curEmojiPage;     // 目前在哪一頁

    /// <summary>
    /// True from the start of a scroll drag until the view stops moving, and for the whole of
    /// moveTo. Cells and page buttons ignore input while it is set.
    /// </summary>
    public bool isDrag;

    // Use this for initialization
    void Start()
    {


        // All grids are built first, and the page indices are reset afterwards.
        getTemplate();

        curMsgPage = 0;
        curEmojiPage = 0;

        RegScrollViewDrag(battleEmojiScrollView);
        RegScrollViewDrag(presetMsgScrollView);
        RegScrollViewDrag(normalEmojiScrollView);


    }

    /// <summary>
    /// Assigns the handlers, replacing any the views already had. isDrag is cleared on the
    /// stopped-moving notification rather than when the drag is released.
    /// </summary>
    void RegScrollViewDrag(UIScrollView view)
    {
        if (view != null)
        {
            view.onDragStarted = new UIScrollView.OnDragNotification(OnDragStart);
            view.onStoppedMoving = new UIScrollView.OnDragNotification(OnDragFinished);
        }
    }

    void OnDragStart()
    {
        isDrag = true;
    }
    void OnDragFinished()
    {
        isDrag = false;
    }
    
    private Vector3 scaleBig = Vector3.one;
    private Vector3 scaleSmall = new Vector3(0.8f, 0.8f, 0.6f);

    public void showTemplate(TemplateMode mode)
    {
        this.mode = mode;
        // Outside battle mode only one container is visible at a time, and the hidden one is only
        // set to alpha 0. The preset alert label shows only together with preset messages.
        if (!isBattleMode)
        {
            if (mode == TemplateMode.Emoji)
            {
                emojiContainer.alpha = 1;
                lb_templateAlert.gameObject.SetActive(false);
                container.alpha = 0;
            }
            else if (mode == TemplateMode.PresetMsg)
            {
                emojiContainer.alpha = 0;
                lb_templateAlert.gameObject.SetActive(true);
                container.alpha = 1;
            }
        }
        else
        {
            emojiContainer.alpha = 1;
            container.alpha = 1;
        }
        updateBtn();
    }

    /// <summary>
    /// Hides and disables the previous button on page 0 and the next button on the last page. In
    /// battle mode the preset page count is used for both modes.
    /// </summary>
    public void updateBtn()
    {
        int maxPage = 0;
        if (!isBattleMode)
        {
            if (mode == TemplateMode.Emoji)
            {
                maxPage = pageCountEmoji;
            }
            else if (mode == TemplateMode.PresetMsg)
            {
                maxPage = pageCountMsg;
            }
        }
        else
        {
            maxPage = pageCountMsg;
        }
        // Any mode other than PresetMsg reads the emoji page.
        int currentPage = mode == TemplateMode.PresetMsg? curMsgPage : curEmojiPage;
        if (currentPage > 0)
        {
            btn_pre.GetComponent<UIWidget>().alpha = 1f;
            btn_pre.GetComponent<BoxCollider>().enabled = true;
        }
        else
        {
            btn_pre.GetComponent<UIWidget>().alpha = 0f;
            btn_pre.GetComponent<BoxCollider>().enabled = false;
        }
        // With 3 pages, page 0 hides the previous button and shows next, while page 2 hides next.
        // With 0 pages both buttons stay hidden.
        if (currentPage < maxPage -1)
        {
            btn_next.GetComponent<UIWidget>().alpha = 1f;
            btn_next.GetComponent<BoxCollider>().enabled = true;
        }
        else
        {
            btn_next.GetComponent<UIWidget>().alpha = 0;
            btn_next.GetComponent<BoxCollider>().enabled = false;
        }
        
    }

    /// <summary>
    /// 讀取模板
    /// </summary>
    private void getTemplate()
    {
        container.alpha = 0;
        emojiContainer.alpha = 0;

        int templateCount = 18;
        int.TryParse(Localization.Get("chat_template_count"), out templateCount);

        // Rounded up, so 20 templates give 4 pages, with 2 cells on the last page.
        int pageCount = (int)Mathf.Ceil(1.0f * templateCount / pageTemplateCount);

        // The same callback serves both scrollers and filters by the current mode's grid list.
        msgScrollGrid.onCenter = updateByCenterOnChird;

        int gridCount = 0;
        UIGrid grid = null;
        for (int i = 0; i < templateCount; i++)
        {

            // 以Grid是否存在來判定是否需要 產生一個新的Grid
            if (i % pageTemplateCount == 0 )
            {
                grid = NGUITools.AddChild<UIGrid>(msgScrollGrid.gameObject);
                grid.name = "Grid " + gridCount;
                if (!isBattleMode)
                {
                    // Page n sits n container widths to the right of page 0.
                    grid.transform.localPosition = new Vector3(gridCount * container.width, 0, -70);
                }
                else
                {
                    grid.transform.localPosition = new Vector3(gridCount * container.width, emojiContainer.height / 2, -70);
                }
                grid.transform.localScale = Vector3.one;
                grid.arrangement = UIGrid.Arrangement.Horizontal;
                grid.cellHeight = 70;
                grid.cellWidth = 281;
                grid.maxPerLine = 2;
                grid.sorting = UIGrid.Sorting.Alphabetic;
                grid.pivot = UIWidget.Pivot.Center;
                gridList.Add(grid);
                

                gridCount += 1;
                pageCountMsg += 1;
            }

            GameObject newCell = GameObject.Instantiate(ChartTamplateButtonPrefab) as GameObject;

            ChatTemplateDisplayButton tdController = newCell.GetComponent<ChatTemplateDisplayButton>();
            if (tdController != null)
            {
                tdController.transform.parent = grid.transform;
                Vector3 localPos = tdController.transform.localPosition;
                localPos.z = -1;
                tdController.transform.localPosition = localPos;
                tdController.transform.localScale = Vector3.one;
                // Template ids are the zero-based loop index, so preset ids run from 0 to
                // templateCount - 1.
                tdController.setTemplateID(i, cellClicked, ChatTemplateDisplayController.TemplateMode.PresetMsg);

                // 給Cell一個可以分辨的名稱
                tdController.name = "TemplateCell " + i.ToString("D2");

                chatCellList.Add(tdController);
            }
        }
        // The pages are placed first, and then each grid arranges its own cells.
        msgScrollGrid.GetComponent<UIGrid>().Reposition();
        presetMsgScrollView.ResetPosition();
        foreach (var item in gridList)
        {
            item.Reposition();
        }

        // From here on, templateCount means the number of sprites in the emoji atlas.
        templateCount = emojiAtlas.spriteList.Count;
        {
            int maxPage = pageCount * pageTemplateCountEmoji;
            if (emojiScrollGrid != null)
            {
                emojiScrollGrid.onCenter = updateByCenterOnChird;
            }
            gridCount = 0;
            grid = null;

            #region EmojiMode
            if (!isBattleMode)
            {
                // Cells are created for whole pages and the surplus is hidden. For example, 30
                // sprites give 2 pages and 42 cells, and cells 30 to 41 are deactivated.
                pageCount = (int)Mathf.Ceil(1.0f * templateCount / pageTemplateCountEmoji);

                maxPage = pageCount * pageTemplateCountEmoji;

                for (int i = 0; i < maxPage; i++)
                {

                    // 以Grid是否存在來判定是否需要 產生一個新的Grid
                    if (i % pageTemplateCountEmoji == 0)
                    {
                        grid = NGUITools.AddChild<UIGrid>(emojiScrollGrid.gameObject);
                        grid.name = "Grid " + gridCount;
                        grid.transform.localPosition = new Vector3(gridCount * emojiContainer.width, 0, -70);
                        grid.transform.localScale = Vector3.one;
                        grid.arrangement = UIGrid.Arrangement.Horizontal;
                        grid.cellHeight = 80;
                        grid.cellWidth = 80;
                        grid.maxPerLine = 7;

                        grid.sorting = UIGrid.Sorting.Alphabetic;
                        grid.pivot = UIWidget.Pivot.Center;
                        emojiGridList.Add(grid);

                        gridCount += 1;
                        pageCountEmoji += 1;
                    }

                    GameObject newCell = GameObject.Instantiate(EmojiTamplateButtonPrefab) as GameObject;

                    ChatTemplateDisplayButton tdController = newCell.GetComponent<ChatTemplateDisplayButton>();
                    if (tdController != null)
                    {
                        tdController.transform.parent = grid.transform;
                        Vector3 localPos = tdController.transform.localPosition;
                        localPos.z = -1;
                        tdController.transform.localPosition = localPos;
                        tdController.transform.localScale = Vector3.one;
                        if (i < templateCount)
                        {
                            tdController.gameObject.SetActive(true);
                            string emojiName = emojiAtlas.spriteList[i].name;
                            tdController.SetEmoji(emojiName, cellClicked);
                        }
                        else
                        {
                            tdController.gameObject.SetActive(false);
                        }
                        // 給Cell一個可以分辨的名稱
                        tdController.name = "EmojiTemplateCell " + i.ToString("D2");

                        emojiCellList.Add(tdController);
                    }
                }
            }
            else
            {
                // Battle mode puts every emoji into one vertical column under the battle scroll
                // view, which counts as a single emoji page.
                grid = NGUITools.AddChild<UIGrid>(battleEmojiScrollView.gameObject);
                grid.name = "Grid " + gridCount;
                grid.transform.localPosition = new Vector3(0, 0, -70);
                grid.transform.localScale = Vector3.one;
                grid.arrangement = UIGrid.Arrangement.Vertical;
                grid.cellHeight = 80;
                grid.cellWidth = 80;
                grid.maxPerLine = 1;
                grid.sorting = UIGrid.Sorting.Alphabetic;
                grid.pivot = UIWidget.Pivot.Center;
                emojiGridList.Add(grid);

                gridCount += 1;
                pageCountEmoji += 1;

                for (int i = 0; i < templateCount; i++)
                {
                    GameObject newCell = GameObject.Instantiate(EmojiTamplateButtonPrefab) as GameObject;

                    ChatTemplateDisplayButton tdController = newCell.GetComponent<ChatTemplateDisplayButton>();
                    if (tdController != null)
                    {
                        tdController.transform.parent = grid.transform;
                        Vector3 localPos = tdController.transform.localPosition;
                        localPos.z = -1;
                        tdController.transform.localPosition = localPos;
                        tdController.transform.localScale = Vector3.one;
                        string emojiName = emojiAtlas.spriteList[i].name;
                        tdController.SetEmoji(emojiName, cellClicked);


                        // 給Cell一個可以分辨的名稱
                        tdController.name = "EmojiTemplateCell " + i.ToString("D2");

                        emojiCellList.Add(tdController);
                    }
                }

            }
            #endregion

            foreach (var item in emojiGridList)
            {
                item.Reposition();
            }

            if (emojiScrollGrid != null)
            {
                emojiScrollGrid.GetComponent<UIGrid>().Reposition();
            }

            if (battleEmojiScrollView != null)
            {
                battleEmojiScrollView.ResetPosition();

            }

            if (normalEmojiScrollView != null)
            {
                normalEmojiScrollView.ResetPosition();
            }
            // Once building is done, centers and scales the current page of the current mode.
            StartCoroutine(moveTo());
        }
    }

    public void cellClicked(ChatTemplateDisplayButton sender)
    {
        // Taps that land during a drag or a page move are ignored, so scrolling never sends a
        // message.
        if (isDrag == false)
        {
            SoundManger.PlaySound(SoundManger.SoundEffectType.None);
            Utility.Trace("**** I Say: " + sender.Text);

            if (OnSendMessage != null)
            {
                OnSendMessage(sender.Text);
            }
        }

    }

    /// <summary>
    /// The page index is not clamped here. moveTo skips centering when the index is out of range,
    /// and updateBtn hides and disables the buttons at the ends.
    /// </summary>
    public void nextPage()
    {
        if (isDrag == false)
        {
            // Only the current mode's page index changes; the other mode keeps its page.
            if (mode == TemplateMode.PresetMsg)
            { 
                curMsgPage += 1;
            }
            else if (mode == TemplateMode.Emoji)
            {
                curEmojiPage += 1;
            }

            StartCoroutine(moveTo());
        }
    }

    public void prePage()
    {
        if (isDrag == false)
        {
            if (mode == TemplateMode.PresetMsg)
            { 
                curMsgPage -= 1;
            }
            else if (mode == TemplateMode.Emoji)
            {
                curEmojiPage -= 1;
            }

            StartCoroutine(moveTo());
        }
    }

    void updateByCenterOnChird(GameObject centeredObject)
    {
        GameObject containerObject = null;
        List<UIGrid> checkList = null;
        if (mode == TemplateMode.PresetMsg)
        {
            containerObject = container.gameObject;
            checkList = gridList;
            // Both scrollers report here, so a grid from the other mode's scroller is ignored.
            if (!checkList.Contains(centeredObject.GetComponent<UIGrid>()))
            {
                return;
            }
        }
        else if (mode == TemplateMode.Emoji)
        {
            containerObject = emojiContainer.gameObject;
            checkList = emojiGridList;
            if (!checkList.Contains(centeredObject.GetComponent<UIGrid>()))
            {
                return;
            }
        }

        // The centered grid's position in the list becomes the page number. That grid is scaled to
        // full size, and every other page to scaleSmall.
        int index = 0;
        foreach (var item in checkList)
        {
            if (centeredObject == item.gameObject)
            {
                if (mode == TemplateMode.PresetMsg)
                {
                    curMsgPage = index;
                }
                else if (mode == TemplateMode.Emoji)
                {
                    curEmojiPage = index;
                }

                CommonMethod.scaleTo(item.gameObject, scaleBig, 0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
            }
            else
            {
                CommonMethod.scaleTo(item.gameObject, scaleSmall, 0.1f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
            }
            index += 1;
        }
        updateBtn();
    }

    private IEnumerator moveTo()
    {
        // Blocks cell clicks and both page buttons for the half second the move takes.
        isDrag = true;
        btn_next.GetComponent<BoxCollider>().enabled = false;
        btn_pre.GetComponent<BoxCollider>().enabled = false;

        GameObject containerObject = null;
        List<UIGrid> checkList = null;
        int targetPage = 0;
        if (mode == TemplateMode.PresetMsg)
        {
            containerObject = container.gameObject;
            checkList = gridList;
            targetPage = curMsgPage;
        }
        else if (mode == TemplateMode.Emoji)
        {
            containerObject = emojiContainer.gameObject;
            checkList = emojiGridList;
            targetPage = curEmojiPage;
        }

        // An out-of-range page skips centering. The scaling loop below then matches no index and
        // scales every page to scaleSmall.
        if (checkList != null && targetPage >= 0 && targetPage < checkList.Count)
        {
            if (mode == TemplateMode.PresetMsg)
            {
                msgScrollGrid.CenterOn(checkList[targetPage].transform);
            }
            else if (mode == TemplateMode.Emoji)
            {
                emojiScrollGrid.CenterOn(checkList[targetPage].transform);
            }
        }

        for (int i = 0; i < checkList.Count; i++)
        {
            UIGrid gridObject = checkList[i];
            if (i == targetPage)
            {
                CommonMethod.scaleTo(gridObject.gameObject, scaleBig, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
            }
            else
            {
                CommonMethod.scaleTo(gridObject.gameObject, scaleSmall, 0.15f, 0f, UITweener.Style.Once, UITweener.Method.EaseOut);
            }
        }

        // After the wait both colliders are re-enabled, and updateBtn then disables whichever
        // button sits at an end.
        yield return new WaitForSeconds(0.5f);
        btn_next.GetComponent<BoxCollider>().enabled = true;
        btn_pre.GetComponent<BoxCollider>().enabled = true;
        updateBtn();
        isDrag = false;
    }
}
