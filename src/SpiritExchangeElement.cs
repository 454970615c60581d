/*
 * Fills one exchange row: maps the rarity to a CharacterIcon_ sprite, then shows the spirit count
 * times the price and their product.
 */
using UnityEngine;

public class SpiritExchangeElement : MonoBehaviour
{	
	public UISprite rarityIcon;
	public UILabel exchangeLabel;
	public UILabel resultLabel;
	
	public void Setup(GameEngine_Pet.Rarity petRarity, int spirtiNum, int price)
	{
		// Rarities outside the switch keep the N icon.
		string icon = "N";
		rarityIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		
		switch (petRarity) 
		{
		case GameEngine_Pet.Rarity.Event:
		{
			icon = "Event";
		}
			break;
		case GameEngine_Pet.Rarity.SSR_Plus:
		{
			icon =  "SSR+";
		}
			break;
		case GameEngine_Pet.Rarity.SSR:
		{
			icon = "SSR";
		}
			break;
		case GameEngine_Pet.Rarity.SR:
		{
			icon = "SR";
		}
			break;
		case GameEngine_Pet.Rarity.R:
		{
			icon = "R";
		}
			break;
		case GameEngine_Pet.Rarity.N:
		{
			icon = "N";
		}
			break;
		}
		
		rarityIcon.spriteName = ("CharacterIcon_" + icon);
		exchangeLabel.text = spirtiNum.ToString() + " x " + price.ToString();
		// E.g. 3 spirits at price 20 show "3 x 20" and "= 60".
		resultLabel.text = "= " + (spirtiNum * price).ToString();
	}
}
