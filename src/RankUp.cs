using UnityEngine;
using SimpleJSON;

/// <summary>
/// Player rank-up popup: the rank, action point limit, action points and friend limit before and
/// after. The battle result gives the server's exp node; the menu gives the values it kept.
/// </summary>
public class RankUp : MonoBehaviour
{
	public delegate void OnRankUpClosed();
	public OnRankUpClosed rankupClosed;
	public JSONNode UserAddExpNode;

	public UILabel oldLevelLabel;
	public UILabel newLevelLabel;
	public UILabel oldAPLabel;
	public UILabel newAPLabel;
	public UILabel oldCurrentAPLabel;
	public UILabel newCurrentAPLabel;
	public UILabel oldFDLabel;
	public UILabel newFDLabel;

	private bool isSetUp = false;

	void Start()
	{
		if (isSetUp)
			return;
		// From the battle result only the rank comes from the server; the other values are shown as they are now.
		PlayerData player = MainGameController.RunningGame.playerInfo;
		int oldLevel = UserAddExpNode != null ? UserAddExpNode["old"]["lv"].AsInt : player.Level;
		SetUp(oldLevel, player.APMaxLimit, player.APAmount, player.FriendLimit);
		if (UserAddExpNode != null)
			newLevelLabel.text = UserAddExpNode["new"]["lv"].Value;
	}

	public void SetUp(int oldLevel, int oldAP, int oldCurrentAP, int oldFD)
	{
		isSetUp = true;
		PlayerData player = MainGameController.RunningGame.playerInfo;
		oldLevelLabel.text = oldLevel.ToString();
		newLevelLabel.text = player.Level.ToString();
		oldAPLabel.text = oldAP.ToString();
		newAPLabel.text = player.APMaxLimit.ToString();
		oldCurrentAPLabel.text = oldCurrentAP.ToString();
		newCurrentAPLabel.text = player.APAmount.ToString();
		oldFDLabel.text = oldFD.ToString();
		newFDLabel.text = player.FriendLimit.ToString();
	}

	public void OnClose()
	{
		if (rankupClosed != null)
			rankupClosed();
		Destroy(gameObject);
	}
}
