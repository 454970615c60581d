/*
 * Popup that lets a guild building receive ticket donations, or be levelled up once enough tickets
 * are in. Setup binds the building, builds a material cell for one fixed item and works out how
 * many tickets are still missing. The cell's quantity callback keeps ticketAmount current.
 * ButtonOnClick then posts either a donation of ticketAmount or a level-up request, guarded by
 * isApi. On reply it refreshes the shared building dictionary and reports back through
 * onQualityUp.
 */
using System;
using System.Collections;
using UnityEngine;
using Beebyte.Obfuscator;
using SimpleJSON;

public class GuildBuildingLevelUpPage : PopupPageContainer
{
    public delegate void ClosePetQualityPageDelegate (JSONNode responseObject);
    /// <summary>
    /// Called with the reply's guild_meta on success, or with null when the third callback path
    /// closes the page.
    /// </summary>
    public ClosePetQualityPageDelegate onQualityUp;

    [SerializeField]
    private UILabel lb_Title;
    /// <summary>
    /// May be assigned in the inspector; otherwise Setup instantiates it from materialPrefab the
    /// first time.
    /// </summary>
    public GuildBuildingMaterialCell need_material;
    [SerializeField]
    private UIButton btn_qualityUp;
    [SerializeField]
    private UILabel lb_qualityBtn;
    [SerializeField]
    private UILabel lb_close;

    public UILabel lb_RequestAmount;

    public GameObject materialPrefab;

    /// <summary>
    /// Number of items chosen in the material cell, kept in step by onItemQTYChanged and sent as
    /// the donation amount.
    /// </summary>
    private int ticketAmount;
    /// <summary>
    /// Tickets still missing for the current level; zero or less means a level-up can be requested.
    /// </summary>
    private int requestTicketAmount;
    private GuildBuildingItem _buildingData;
    /// <summary>
    /// True while a request is in flight; ButtonOnClick returns at once while it is set.
    /// </summary>
    public bool isApi;
    
    
    /// <summary>
    /// Item whose owned quantity is offered for donation and reduced locally after a successful
    /// donation.
    /// </summary>
    string itemID = "7006005";

    protected override void Awake()
    {
        base.Awake();
        lb_qualityBtn.text      = Localization.Get("upgrade");
        lb_close.text           = Localization.Get("close");
        lb_Title.text           = Localization.Get("guildBuildingUpgrade");
        // Stays disabled until Setup's ButtonUpdate decides between upgrade and donation.
        btn_qualityUp.isEnabled = false;
    }
    
    public void Setup(GuildBuildingItem data)
    {
        _buildingData = data;
        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if (need_material == null)
        {
            // Created once, so repeated Setup calls reuse the same cell and callback.
            need_material = Instantiate(materialPrefab).GetComponent<GuildBuildingMaterialCell>();
            need_material.transform.parent = ContentContainer.transform;
            need_material.transform.localPosition = Vector3.zero;
            need_material.transform.localScale = Vector3.one;
            need_material.OnItemQTYChanged = onItemQTYChanged;
            Utility.AddRenderOrder(need_material.gameObject, 300, true);
        }

        ItemData materialItem = ServerSettingManager.Instance.dict_AllItemBaseInfo[itemID];
        // Owned quantity comes from the player's item dictionary, or 0 when the item is absent.
        // setupItem resets the chosen amount, which fires onItemQTYChanged.
        need_material.setupItem(materialItem, playerData.itemDict.ContainsKey(materialItem.Item_id) ? playerData.itemDict[materialItem.Item_id].ItemQTY : 0);

        int guildBuildingBaseTicket = Converter.GetGuildBuildingBaseTickect(_buildingData.maxTicket, _buildingData.Level, _buildingData.MaxLevel);
        // Example: if 30 tickets are needed at this level and 12 are donated, 18 are still
        // requested.
        requestTicketAmount = guildBuildingBaseTicket - _buildingData.ticket;
        lb_RequestAmount.text = Localization.Format("guild_building_require", _buildingData.ticket, guildBuildingBaseTicket);
        ButtonUpdate();
    }

    /// <summary>
    /// Caps the chosen amount. Once ticketAmount already covers the requirement, a further increase
    /// is undone with ReduceItem(true), whose skip flag stops this callback from running again.
    /// Example: with 18 requested and 18 chosen, adding one gives qty 19, which is pulled back to
    /// 18.
    /// </summary>
    private void onItemQTYChanged(GuildBuildingMaterialCell cell, int qty, bool skipExpChangeChecking, bool fromResponse)
    {
        bool result = ticketAmount >= requestTicketAmount;
        
        if (result)
        {
            if (requestTicketAmount == 0 || ticketAmount < qty)
            {
                cell.ReduceItem(true);
                return;
            }
        }

        ticketAmount = qty;
        // Any positive amount enables the button, which then sends a donation.
        btn_qualityUp.isEnabled = ticketAmount > 0;
    }

    public void ButtonUpdate()
    {
        // With nothing missing the button reads upgrade and is enabled; otherwise it reads donate
        // and waits for a material choice.
        bool isEnough = requestTicketAmount <= 0;
        btn_qualityUp.isEnabled = isEnough;
        lb_qualityBtn.text = isEnough ? Localization.Get("upgrade") : Localization.Get("donate");
    }

    public void ButtonOnClick()
    {

        if (isApi)
            return;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

        PlayerData player = MainGameController.RunningGame.playerInfo;

        // Matches ButtonUpdate: no missing tickets means a level-up request, otherwise a donation.
        if (requestTicketAmount <= 0)
        {
            Hashtable post = new Hashtable();
            post.Add("building_id", _buildingData.ID);
            post.Add("level", _buildingData.Level);
            Utility.showLoadingIndicator(false, 0f);
            isApi = true;
            APIRequest request = new APIRequest(APIPath.GuildBuildingLevelUp, NetworkHandler.HTTP_METHOD_POST, post);
            APIRequester.Instance.SendAPIRequestWithResponse(request, (responseObject) =>
                {
                    isApi = false;
                    Utility.hideHalfLoadingIndicator();
                    onQualityUp(responseObject["guild_meta"]);
                    base.OnClose();
                },
                (www, apiError) =>
                {
                    // On error every popup is removed, and the nav page, if still shown, reloads
                    // the building list from the server.
                    isApi = false;
                    Utility.hideHalfLoadingIndicator();
                    MainGameController.RunningGame.pageManager.removeAllPopupPage();
                    if (GuildBuildingNavPage.instance != null)
                        GuildBuildingNavPage.instance.getDetail();
                },
                (updatedObj) =>
                {
                    Utility.hideHalfLoadingIndicator();
                    isApi = false;
                    // Applies a building_meta for this building to both the dictionary entry and
                    // the page's copy before closing.
                    if (updatedObj != null && updatedObj["building_meta"] != null && updatedObj["building_meta"]["building_id"].Value == _buildingData.ID)
                    {
                        ServerSettingManager.Instance.dict_GuildBuildingsInfo[_buildingData.ID].UpdateMeta(updatedObj["building_meta"]);
                        _buildingData.UpdateMeta(updatedObj["building_meta"]);
                    }
                    onQualityUp(null);
                    base.OnClose();
                }
            );  
        }
        else
        {
            Hashtable post = new Hashtable();
            post.Add("building_id", _buildingData.ID);
            post.Add("amount", ticketAmount);
            post.Add("level", _buildingData.Level);
            Utility.showLoadingIndicator(false, 0f);
      
            isApi = true;
            APIRequest request = new APIRequest(APIPath.GuildBuildingDonateTicket, NetworkHandler.HTTP_METHOD_POST, post);
            APIRequester.Instance.SendAPIRequestWithResponse(request, (responseObject) =>
                {
                    // isApi is cleared first, so a follow-up ButtonOnClick is not blocked by its
                    // own guard.
                    isApi = false;
                    Utility.hideHalfLoadingIndicator();
                    // Every building in the reply is refreshed, and _buildingData is rebound to
                    // the dictionary entry for its ID, so Setup below reads the new ticket count.
                    foreach (string key in responseObject["guild_meta"]["meta_value"].Keys)
                    {
                        if (ServerSettingManager.Instance.dict_GuildBuildingsInfo.ContainsKey(key))
                        {
                            ServerSettingManager.Instance.dict_GuildBuildingsInfo[key].UpdateMeta(responseObject["guild_meta"]["meta_value"][key]);
                            if (_buildingData.ID == ServerSettingManager.Instance.dict_GuildBuildingsInfo[key].ID)
                            {
                                _buildingData = ServerSettingManager.Instance.dict_GuildBuildingsInfo[key];
                            }
                        }
                    }
                    onQualityUp(responseObject["guild_meta"]);

                    
                    
                    int finalAmount = 0;
                    if (player.itemDict.ContainsKey(itemID))
                    {
                        // Donated items are subtracted locally. The cell is then set up again with
                        // what remains, which resets its chosen amount to zero.
                        player.itemDict[itemID].ItemQTY -= ticketAmount;
                        finalAmount = player.itemDict[itemID].ItemQTY;
                    }
                    need_material.setupItem(need_material.ItemData, finalAmount, true);
                    ticketAmount = 0;
                    if (requestTicketAmount == 0)
                    {
                        ButtonOnClick();
                    }
                    else
                    {
                        // Recomputes the missing tickets from the refreshed data and updates the
                        // label and button.
                        Setup(_buildingData);
                    }
                },
                (www, apiError) =>
                {
                    isApi = false;
                    Utility.hideHalfLoadingIndicator();
                    MainGameController.RunningGame.pageManager.removeAllPopupPage();
                    if (GuildBuildingNavPage.instance != null)
                        GuildBuildingNavPage.instance.getDetail();
                },
                (updatedObj) =>
                {
                    isApi = false;
                    Utility.hideHalfLoadingIndicator();
                    
                    if (updatedObj != null && updatedObj["building_meta"] != null && updatedObj["building_meta"]["building_id"].Value == _buildingData.ID)
                    {
                        ServerSettingManager.Instance.dict_GuildBuildingsInfo[_buildingData.ID].UpdateMeta(updatedObj["building_meta"]);
                        _buildingData.UpdateMeta(updatedObj["building_meta"]);
                    }
                    onQualityUp(null);
                    base.OnClose();
                }
            );
        }
    }


}
