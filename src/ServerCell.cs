/*
 * A ServerCell shows one server from a ServerData: its localized name, a green or red status box
 * from isSmooth, and a recommended flag. A tap plays a sound and, 0.2 seconds later, passes the
 * server's id to the callback given to Setup, so Setup must run before any tap. ServerData parses
 * one server record from JSON and classifies it by server_type.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;

public class ServerCell : MonoBehaviour {

	public UILabel nameLabel;
	public UISprite statusSprite;
	public GameObject recommendFlag;
	private Action<int> _callBack;
	const string statusGreen = "CheckBox_Green";
	const string statusRed = "CheckBox_Red";
	
	public ServerData data;
	public bool hasUser = false;

	public GameObject petIconPrefab;

	public void Setup(ServerData data, Action<int> callBack)
	{
		this.data = data;
		UILocalize.Set(nameLabel, data.name);
		this.statusSprite.spriteName = this.data.isSmooth ? statusGreen : statusRed;
		this.recommendFlag.SetActive(this.data.isRecommend);
		this._callBack = callBack;
	}

	/// <summary>
	/// Needs at least six values: the first becomes the icon's id string and the next five go to
	/// setupIcon in order, and fewer values throw IndexOutOfRangeException. It also marks the cell
	/// as having a user.
	/// </summary>
	public void SetupPetLeader(int[] values)
	{
		var petController = Instantiate (petIconPrefab).GetComponent<PetIconController_v2>();
		petController.transform.parent = this.transform;
		petController.transform.localScale = new Vector3 (0.7f, 0.7f, 0.7f);
		petController.transform.localPosition = new Vector3 (175f, 0f, 0f);
		petController.setupIcon( values[0].ToString(), values[1], values[2], values[3], values[4], values[5], PetIconController_v2.Mode.Normal );
		Utility.AddRenderOrder( petController.gameObject, 250 , true );
		hasUser = true;
	}

	public void OnTap()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
		StartCoroutine(this.DelayCallBack());
	}
	
	IEnumerator DelayCallBack()
	{
		yield return new WaitForSeconds(0.2f);
		if (this._callBack != null) _callBack(this.data.id);
	}

}

public class ServerData
{
    public int id;   // 伺服器編號
    public string prefix;
    public int status = 0;
    public int sort;
	public int serverType; 
    public string apiDomain;
    public string name;
    public bool isRecommend;
    public bool isSmooth = true;
    public int serverGroup = -1;

    public ServerData( JSONNode node )
    {
        if (node != null)
        {
            this.id = node["id"].AsInt;
			this.serverType = node["server_type"].AsInt;
            this.prefix = node["prefix"].Value;
            this.apiDomain = node["api_domain"].Value;
            this.name = node["name"].Value;
            this.status = node["status"].AsInt;
            // Only status 1 counts as smooth; any other status shows the red box.
            this.isSmooth = status == 1;
            this.isRecommend = node["recommened"].AsInt == 1;
            this.sort = node["sort"].AsInt;
            if (node["server_group"] != null)
            {
                this.serverGroup = node["server_group"].AsInt;
            }      

        }
    }

	/// <summary>
	/// serverType 0, 1 and 2 select API, socket and chat socket, and any other value matches none
	/// of them.
	/// </summary>
	public bool isAPIServer {
		get {
			return serverType == 0;
		}
	}

	public bool isSocketServer {
		get {
			return serverType == 1;
		}
	}

	public bool isChatSocketServer {
		get {
			return serverType == 2;
		}
	}
}
