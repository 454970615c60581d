/*
 * Shows the icon of one asset. Setting the type, the id or both redraws it at once. Currencies use
 * a named sprite from the atlas; items, game currencies and event currency use a picture loaded
 * from disk. Only the widget that has something to show is switched on.
 */
using UnityEngine;

/// <summary>
/// Small icon of an asset (currency, item or game currency). Currencies are sprites of the common
/// atlas on m_IconSprite; items and game currencies are pictures loaded into m_IconTexture.
/// </summary>
public class AssetIconModule : MonoBehaviour
{
	/// <summary>
	/// Either widget may be left unassigned; UpdateIcon checks each one for null before using it.
	/// </summary>
	[SerializeField]
	protected UISprite m_IconSprite;
	[SerializeField]
	protected UI2DSprite m_IconTexture;

	private RewardType m_AssetType = RewardType.NONE;
	private string m_AssetID = string.Empty;

	public RewardType AssetType
	{
		get { return m_AssetType; }
		set
		{
			// Each setter redraws on its own, so setting the type and then the id draws once with
			// the old id. SetAsset assigns both and draws once.
			m_AssetType = value;
			UpdateIcon();
		}
	}

	public string AssetID
	{
		get { return m_AssetID; }
		set
		{
			m_AssetID = value;
			UpdateIcon();
		}
	}

	public void SetAsset(RewardType assetType, string assetID)
	{
		m_AssetType = assetType;
		m_AssetID = assetID;
		UpdateIcon();
	}

	/// <summary>
	/// Sprite of the common atlas for a currency; null for assets shown as a loaded picture.
	/// </summary>
	public static string GetSpriteName(RewardType assetType)
	{
		switch (assetType)
		{
			case RewardType.Coin:
				return "UI_PVP_Coin";
			case RewardType.Gem:
				return "UI_PVP_Diamond";
			case RewardType.Honor:
				return "UI_PVP_HonorCrystal";
			case RewardType.GuildCoin:
				return "Icon_Guild_coin";
			case RewardType.SpiritPoint:
				return "UI_SHOP_charsoul";
			case RewardType.GodSpiritPoint:
				return "UI_SHOP_celestials";
			case RewardType.AP:
				return "AP_Big";
			case RewardType.Stamina:
				return "SystemIcon_Energy_big";
			case RewardType.Gold:
				return "SystemIcon_Coin_big";
			case RewardType.SuccinctStone:
				return "Icon_WakeStone";
			case RewardType.AccExp:
				return "XP";
			case RewardType.Wheel_Chip:
				return "CasinoCoin";
			case RewardType.WhatSex_Energy:
				return "M_coin_item";
			default:
				return null;
		}
	}

	private void UpdateIcon()
	{
		Sprite picture = null;
		if (m_AssetType == RewardType.Item)
		{
			// An unknown item gives null info, so picture stays null and the texture widget is
			// hidden.
			ItemData info = RewardData.FindItemDataByRewardData(new RewardData(m_AssetType, m_AssetID));
			if (info != null)
			{
				// The picture is not kept by AssetsManager, so every redraw loads a new sprite and
				// texture from disk.
				picture = AssetsManager.CreateSpriteFromDocumentPath(info.ItemIconPath);
			}
		}
		else if (m_AssetType == RewardType.GameCurrency)
		{
			// The null check comes first because Dictionary.ContainsKey throws on a null key.
			if (m_AssetID != null && ServerSettingManager.Instance.dict_GameCurrencySetting.ContainsKey(m_AssetID))
			{
				picture = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_GameCurrencySetting[m_AssetID].iconPath);
			}
		}
		else if (m_AssetType == RewardType.EventCurrecny)
		{
			picture = Converter.GetEventPointIcon(string.Empty);
		}

		string spriteName = GetSpriteName(m_AssetType);
		if (m_IconSprite != null)
		{
			// Item, GameCurrency and EventCurrecny have no sprite name, so at most one widget
			// shows; a type in neither group, such as NONE, hides both.
			m_IconSprite.gameObject.SetActive(spriteName != null);
			if (spriteName != null)
			{
				m_IconSprite.spriteName = spriteName;
			}
		}
		if (m_IconTexture != null)
		{
			m_IconTexture.gameObject.SetActive(picture != null);
			// Null is assigned too, so an earlier picture does not stay on screen after a change.
			m_IconTexture.sprite2D = picture;
		}
	}
}
