/*
 * Item cell that lets the player pick how many of one owned item to hand in, from 0 up to the
 * owned count. Icon clicks and the add or reduce buttons change the chosen amount. Holding a
 * button repeats the change from Update with a shrinking interval. Each change redraws the label
 * and, unless told to skip, reports the amount through OnItemQTYChanged.
 */
using System;
using UnityEngine;
using Beebyte.Obfuscator;

public class GuildBuildingMaterialCell : MonoBehaviour
{
    [SerializeField]
    private ItemIconController itemController;
    [SerializeField]
    private UILabel lb_owmQty;
    [SerializeField]
    private UIButton btn_reduceItem;
    [SerializeField]
    private UIButton btn_addItem;

    /// <summary>
    /// Owned quantity and the upper bound for _requestQTY.
    /// </summary>
    public int    DisplayQTY;
    /// <summary>
    /// Amount chosen, kept between 0 and DisplayQTY.
    /// </summary>
    protected int _requestQTY;
    public int RequestQTY
    {
        get { return _requestQTY; }
    }

    public ItemData ItemData;

    public ItemIconController ItemController
    {
        get { return itemController; }
    }

    public delegate void OnItemQTYChangedDelegate(GuildBuildingMaterialCell cell, int qty, bool skipExpChangeChecking, bool fromResponse);

    public OnItemQTYChangedDelegate OnItemQTYChanged;

    /// <summary>
    /// Resets the chosen amount to 0 and fires OnItemQTYChanged, so listeners see the reset.
    /// </summary>
    public void setupItem(ItemData item, int playerQTY = 0, bool fromResponse = false)
    {
        this.ItemData = item;
        itemController.setupItemData(item, RestorePageId.GuildBuilding, string.Empty);
        _requestQTY      = 0;
        DisplayQTY       = playerQTY;
        updateQTYLabel(false, fromResponse);
    }

    void updateQTYLabel(bool skipExpChangeChecking = false, bool fromResponse = false)
    {
        // A non-zero choice shows as chosen/owned with a colour tag and reveals the reduce button.
        if (_requestQTY > 0)
        {
            lb_owmQty.text = "[B6FF00FF]" + _requestQTY + "[-]/" + DisplayQTY;
            btn_reduceItem.gameObject.SetActive(true);
        }
        else
        {
            lb_owmQty.text = DisplayQTY.ToString();
            btn_reduceItem.gameObject.SetActive(false);
        }

        // The icon is greyed when none are owned.
        if (DisplayQTY > 0)
        {
            itemController.GetComponent<UI2DSprite>().color = Color.white;
        }
        else
        {
            itemController.GetComponent<UI2DSprite>().color = Color.grey;
        }

        if (!skipExpChangeChecking && OnItemQTYChanged != null)
            OnItemQTYChanged(this, _requestQTY, skipExpChangeChecking, fromResponse);
    }


    public void ItemIconDidClick(ItemIconController itemIcon)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
        AddItem();
    }

    /// <summary>
    /// Stops at DisplayQTY; the sound and callback still run when the amount is already at the
    /// limit.
    /// </summary>
    public void AddItem(bool skipExpChangeChecking = false)
    {
        if (_requestQTY + 1 <= DisplayQTY)
            _requestQTY++;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
        updateQTYLabel(skipExpChangeChecking);
    }
    
    /// <summary>
    /// Clamped at zero, and the sound plays only when the amount actually dropped. LevelUpPage
    /// passes true to undo a step without re-entering its own callback.
    /// </summary>
    public void ReduceItem(bool skipExpChangeChecking = false)
    {
        _requestQTY--;
        if (_requestQTY < 0)
            _requestQTY = 0;
        else
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
        updateQTYLabel(skipExpChangeChecking);
    }

    protected float onPressTimerLimit = 0.3333f;
    /// <summary>
    /// +1 while add is held, -1 while reduce is held, 0 when idle.
    /// </summary>
    protected int   onPressFlag       = 0;
    protected float onPressTimer      = 0;
    /// <summary>
    /// Signed count of repeated steps in the current hold; its size sets the repeat interval.
    /// </summary>
    protected int   onPressLevelCount = 0;

    /// <summary>
    /// Starts a hold only if at least one step is possible, and switching direction resets the
    /// counters first. The first step comes from Update after the initial interval.
    /// </summary>
    public void onPressedTargetLvButton(GameObject sender)
    {
        if (sender == btn_addItem.gameObject)
        {
            if (_requestQTY + 1 <= DisplayQTY)
            {
                if (this.onPressFlag == -1)
                {
                    this.resetOnPress();
                }
                this.onPressFlag = 1;
            }
        }
        else if (sender == btn_reduceItem.gameObject)
        {
            if (_requestQTY - 1 >= 0)
            {
                if (this.onPressFlag == 1)
                {
                    this.resetOnPress();
                }
                this.onPressFlag = -1;
            }
        }
    }

    void Update()
    {
        if (this.onPressFlag != 0)
        {
            this.onPressTimer += Time.deltaTime;
            // The interval shrinks with the steps already taken: 0.3333 s at first, then 0.1 s
            // after more than 2, 0.05 after more than 4, 0.025 after more than 20 and 0.005 after
            // more than 40.
            if (this.onPressTimer >= this.onPressTimerLimit)
            {
                this.onPressTimer = 0;
                if (Math.Abs(this.onPressLevelCount) > 2)
                {
                    this.onPressTimerLimit = 0.1f;
                }
                if (Math.Abs(this.onPressLevelCount) > 4)
                {
                    this.onPressTimerLimit = 0.05f;
                }
                if (Math.Abs(this.onPressLevelCount) > 20)
                {
                    this.onPressTimerLimit = 0.025f;
                }
                if (Math.Abs(this.onPressLevelCount) > 40)
                {
                    this.onPressTimerLimit = 0.005f;
                }
                this.onPressLevelCount += this.onPressFlag;
                _requestQTY                += this.onPressFlag;
                bool valueChanged = true;
                // Overshooting either bound clamps the amount, ends the hold and mutes the sound;
                // the label and callback still run.
                if (_requestQTY > DisplayQTY)
                {
                    _requestQTY = DisplayQTY;
                    this.resetOnPress();
                    valueChanged = false;
                }
                if (_requestQTY < 0)
                {
                    _requestQTY = 0;
                    this.resetOnPress();
                    valueChanged = false;
                }
                if (valueChanged)
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
                updateQTYLabel();
            }
        }
    }

    public void onReleaseTargetLvButton(GameObject sender)
    {
        this.resetOnPress();
    }

    protected void resetOnPress()
    {
        this.onPressFlag       = 0;
        this.onPressTimer      = 0;
        this.onPressLevelCount = 0;
        this.onPressTimerLimit = 0.3333f;
    }
}
