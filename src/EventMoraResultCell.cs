/*
 * Shows the result of one round as a row: wine icon, round number, both signs, and the exp gained
 * or energy lost.
 */
using UnityEngine;

/// <summary>
/// Event mora result cell.
/// </summary>
public class EventMoraResultCell : MonoBehaviour
{
	public UILabel resultLable;
	public UISprite resultSpriteExp;
	public UISprite resultSpriteWillPower;
	public UILabel roundLable;
	public UISprite playerMora;
	public UISprite npcMoral;
	public UISprite resultStatus;
	public ImageFromFile wineIcon;
	public GameObject wastedEffectGo;

	/// <summary>
	/// moraResult 2 is a win, 1 a loss, and anything else a draw. The opponent's sign is (player
	/// sign + result) mod 3; for example, player sign 1 with a win shows sign 0. Only the win and
	/// loss branches switch on an icon and fill the label.
	/// </summary>
	public void Setupresult ( MoraSign playerMoraSign , int moraResult, int roundnum, string wineIconPath, int winAddPower, int loseLessPower) {
		this.wineIcon.LoadTex(wineIconPath);
		this.roundLable.text = "Round " + roundnum;
		this.playerMora.spriteName = "eventmora_sign_"+(int)playerMoraSign;
		this.npcMoral.spriteName = "eventmora_sign_" + (((int)playerMoraSign + moraResult) % 3);

		if (moraResult == 2)
		{
			resultLable.color = new Color (252/255.0f, 88/255.0f, 144/255.0f);
			resultLable.text = "+" + winAddPower.ToString ();
			resultSpriteExp.gameObject.SetActive(true);
			resultStatus.spriteName = "BattleResult_BigText_WIN";
		}
		else if (moraResult == 1)
		{
			resultLable.color = new Color (61/255.0f, 204/255.0f, 212/255.0f);
			resultLable.text = "-" + loseLessPower.ToString ();
			resultSpriteWillPower.gameObject.SetActive(true);
			resultStatus.spriteName = "BattleResult_BigText_LOSE";
		}
		else
		{
			resultLable.color = new Color (255/255.0f, 255/255.0f, 255/255.0f);
			resultStatus.spriteName = "BattleResult_BigText_DRAW";
			this.resultLable.text = string.Empty;
		}


	}
}
