/*
 * Runs one item icon in an NGUI list: setupItemData fills the sprite, border and quantity label,
 * and the press and release hooks from Awake choose between a tooltip and a tap. A press starts a
 * coroutine that shows the item's tooltip while the touch stays held near where it began. A
 * release stops that coroutine, hides the tooltip and, for a short still touch, calls iconClicked.
 * iconClicked runs the click delegate and, unless a handler set isUsing, opens a redirect popup
 * whose close refreshes the quantity from the player's inventory.
 */
using System;
using System.Collections;
using UnityEngine;

public class ItemIconController : MonoBehaviour
{
    public delegate void IconClickedDelegate(ItemIconController itemIcon);

    /// <summary>
    /// Called by iconClicked after isUsing is reset to false, so a handler can take the click by
    /// setting isUsing to true, which keeps the redirect popup closed.
    /// </summary>
    public ItemIconController.IconClickedDelegate _iconClicked;

    [SerializeField]
    private RedirectNode redirectNode;

    protected ItemData itemData;

    public UISprite itemBound;

    public UILabel lb_QTY;

    public bool isUsing;

    protected RestorePageId itemIconRestorePageID;

    protected string restoreAssetID = string.Empty;

    public UIScrollView scrollView;

    public bool amountRequest;

    public int requestAmount;

    private bool canRedirect;

    public bool canShowToolTip;

    public Vector2 mousePosition = Vector2.zero;

    public Vector2 currentInputPos = Vector2.zero;

    public float pressTime;

    private Coroutine toolTipsCoroutine;

    /// <summary>
    /// Shared by every icon, so only one redirect popup can be open at a time; the popup's close
    /// callback clears it.
    /// </summary>
    private static GameObject redirectPopupObj;

    public ItemData MyItemData
    {
        get
        {
            return this.itemData;
        }
    }

    private void Awake()
    {
        // The press and release hooks are only wired when a UIEventTrigger is on the same object.
        if (base.GetComponent<UIEventTrigger>() != null)
        {
            EventDelegate.Add(base.GetComponent<UIEventTrigger>().onPress, new EventDelegate.Callback(this.onPressed));
            EventDelegate.Add(base.GetComponent<UIEventTrigger>().onRelease, new EventDelegate.Callback(this.onReleased));
        }
        this.scrollView = base.GetComponentInParent<UIScrollView>();
        base.enabled = false;
        PagesManager pageManager = MainGameController.RunningGame.pageManager;
        int count = 0;
        // Counts team arrangement and stage selection pages on the navigation stack. One of each
        // gives a count of 2 and turns redirecting off. This runs once, so later page changes
        // don't update canRedirect.
        foreach (PageControllerBase current in pageManager.navPagesList)
        {
            if (current is TeamArrangementPage || current is StageSelectionLayer)
            {
                count++;
            }
        }
        this.canRedirect = (count < 2);
    }

    private void Update()
    {
    }

    public void SetAmountRequest(int amount)
    {
        // A zero or negative amount turns the request off, but the value is still stored.
        this.amountRequest = (amount > 0);
        this.requestAmount = amount;
    }

    public void setupItemData(ItemData itemdata, RestorePageId itemIconRestorePageID = RestorePageId.None, string restoreAssetID = "")
    {
        this.itemIconRestorePageID = itemIconRestorePageID;
        this.restoreAssetID = restoreAssetID;
        this.itemData = itemdata;
        // Sprite and border change only when there is an icon path; the quantity label below is
        // set either way.
        if (itemdata.ItemIconPath != null)
        {
            UI2DSprite component = base.GetComponent<UI2DSprite>();
            Sprite sprite = AssetsManager.CreateSpriteFromDocumentPath(itemdata.ItemIconPath, true);
            if (sprite != null)
            {
                component.nextSprite = sprite;
            }
            if (this.itemBound != null)
            {
                // Quality 3 selects "CharacterIcon_Border_Lv3"; zero or negative falls back to
                // Lv1.
                if (itemdata.ItemQuality > 0)
                {
                    this.itemBound.spriteName = "CharacterIcon_Border_Lv" + itemdata.ItemQuality.ToString();
                }
                else
                {
                    this.itemBound.spriteName = "CharacterIcon_Border_Lv1";
                }
            }
        }
        // Large counts are capped in the label, e.g. 12000 shows as "9999+".
        this.lb_QTY.text = ((itemdata.ItemQTY > 9999) ? "9999+" : itemdata.ItemQTY.ToString());
    }

    public void showQty()
    {
        this.lb_QTY.alpha = 1f;
    }

    public void hideQty()
    {
        this.lb_QTY.alpha = 0f;
    }

    public void iconClicked()
    {
        this.isUsing = false;
        if (this._iconClicked != null)
        {
            this._iconClicked(this);
        }
        if (!this.isUsing)
        {
            this.showRedirectPopup();
        }
    }

    public void setDepth(int targetDepth)
    {
        // Only the difference is passed on: a current depth of 5 and a target of 8 gives an offset
        // of 3 for this transform, and equal depths do nothing.
        if (targetDepth != base.GetComponent<UI2DSprite>().depth)
        {
            int depthOffset = targetDepth - base.GetComponent<UI2DSprite>().depth;
            CommonMethod.resetDepthOfAllChild(depthOffset, base.transform);
        }
    }

    public void onPressed()
    {
        // onReleased and showToolTip compare against this press time and position. The tooltip
        // coroutine starts only when item data is set.
        this.pressTime = RealTime.time;
        if (this.itemData != null)
        {
            this.mousePosition = Input.mousePosition;
            this.toolTipsCoroutine = base.StartCoroutine(this.showToolTip());
        }
    }

    private void OnEnable()
    {
        ToolTip.hiddenToolTip();
    }

    private void OnDestroy()
    {
        ToolTip.hiddenToolTip();
    }

    public void onReleased()
    {
        if (this.toolTipsCoroutine != null)
        {
            base.StopCoroutine(this.toolTipsCoroutine);
        }
        ToolTip.hiddenToolTip();
        this.currentInputPos = Input.mousePosition;
        // A tap must end within 0.35 s of the press and within 30 pixels of it. A press at
        // (100,100) released at (120,110) after 0.2 s is about 22.4 pixels away, so it counts. A
        // scroll drag beyond 0.08 cancels the tap.
        bool isTap = RealTime.time - this.pressTime <= 0.35f;
        isTap &= (Vector2.Distance(this.mousePosition, this.currentInputPos) <= 30f);
        if (this.scrollView != null && this.scrollView.isDragging && this.scrollView.maxDragRange > 0.08f)
        {
            isTap = false;
        }
        if (isTap)
        {
            this.iconClicked();
        }
    }

    private IEnumerator showToolTip()
    {
        // Delays the hold check until after the press; a release in between stops this coroutine
        // through onReleased.
        yield return new WaitForSeconds(0f);
        base.enabled = true;
        bool isHeld = Input.GetMouseButton(0);
        // When the button is up, a far-off position is recorded, so the distance check below fails
        // as well.
        this.currentInputPos = (isHeld ? (Vector2)Input.mousePosition : new Vector2(10000f, 10000f));
        isHeld &= (Vector2.Distance(this.mousePosition, this.currentInputPos) <= 30f);
        if (this.scrollView != null && this.scrollView.isDragging && this.scrollView.maxDragRange > 0.08f)
        {
            isHeld = false;
        }
        if (isHeld)
        {
            // Literal backslash-n sequences in the description become real line breaks.
            ToolTip.showToolTip(base.GetComponent<UIWidget>(), UICamera.currentTouch, this.itemData.ItemName, -1, this.itemData.Description.Replace("\\n", "\n"), 410, NGUIText.Alignment.Left, 0.4f);
        }
    }

    private void showRedirectPopup()
    {
        // The popup needs all of these: a restore page, an active redirect node, redirect data for
        // this item id, no other popup already open, and canRedirect from Awake.
        if (this.itemIconRestorePageID != RestorePageId.None && this.redirectNode != null && this.redirectNode.gameObject.activeSelf)
        {
            RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(RewardType.Item, this.MyItemData.Item_id);
            if (redirectData != null && ItemIconController.redirectPopupObj == null && this.canRedirect)
            {
                if (this.amountRequest)
                {
                    RewardData targetRewardData = new RewardData(RewardType.Item, this.itemData.Item_id, this.requestAmount);
                    // With a requested amount, the target reward is also passed to RaidResultPopup
                    // through its static field.
                    RaidResultPopup.targetRewardData = targetRewardData;
                }
                ItemIconController.redirectPopupObj = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
                RedirectPopup component = ItemIconController.redirectPopupObj.GetComponent<RedirectPopup>();
                if (component != null)
                {
                    // Closing frees the shared popup slot for other icons and refreshes this
                    // icon's quantity.
                    component.onCloseDelegate = delegate()
                    {
                        ItemIconController.redirectPopupObj = null;
                        this.updateQty();
                    };
                    string idKey = string.Empty;
                    // Pet pages pass the asset id under "pet_id" and god pages under "god_id";
                    // other pages leave the key empty.
                    switch (this.itemIconRestorePageID)
                    {
                        case RestorePageId.PetDetail_Summoned:
                        case RestorePageId.PetDetail_nonSummoned:
                        case RestorePageId.Pet_QualityUp:
                        case RestorePageId.Pet_QualityUp_RedirectPopup:
                            idKey = "pet_id";
                            break;
                        case RestorePageId.GodLevelUp:
                        case RestorePageId.GodDetail:
                            idKey = "god_id";
                            break;
                    }
                    Hashtable hashtable = new Hashtable();
                    hashtable.Add(idKey, this.restoreAssetID);
                    hashtable.Add("page_id", this.itemIconRestorePageID);
                    hashtable.Add("item_data", this.itemData);
                    if (this.amountRequest)
                    {
                        hashtable.Add("item_request_Amount", this.requestAmount);
                    }
                    component.setupPopup(redirectData, hashtable);
                }
            }
        }
    }

    private void updateQty()
    {
        // If the item is not in the inventory, the label keeps its old text.
        if (MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(this.itemData.Item_id))
        {
            int itemQTY = MainGameController.RunningGame.playerInfo.itemDict[this.itemData.Item_id].ItemQTY;
            this.lb_QTY.text = ((itemQTY > 9999) ? "9999+" : itemQTY.ToString());
        }
    }
}
