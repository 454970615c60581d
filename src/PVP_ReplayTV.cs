using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using SimpleJSON;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using GameEngine_Battle;

public class PVP_ReplayTV : MonoBehaviour
{

    public UILabel messageLabel;
    public GameObject inputGroup;

    public UIPopupList serverList;
    public UILabel serverPrefixLable;
    public bool quickTest;

    AssetsDownloader downloader;
    bool serverInited;
    // Use this for initialization
    void Start()
    {
        messageLabel.text = "Please Build with Correnct Setting";
    }

    IEnumerator DoStart()
    {
        messageLabel.text = "Initializing...";

        yield return StartCoroutine(StartUpdateProcess());

        messageLabel.text = "Update finish";

        if(PVPReplayTVStateMachine.instance.currentState is ReplayPlayerInitState)
        {
            PVPReplayTVStateMachine.instance.currentState = PVPReplayTVStateMachine.instance.currentState.ToNextState();
        }

        //push available server
        if (ServerSettingManager.Instance.dict_AllAPIServer.Count > 0)
        {
            serverList.Clear();
            ServerData last = null;
            foreach (var item in ServerSettingManager.Instance.dict_AllAPIServer)
            {
                serverList.AddItem(item.Value.prefix);
                last = item.Value;
            }
            serverList.value = last.prefix;
            serverPrefixLable.text = serverList.value;
        }
    }

    IEnumerator StartUpdateProcess()
    {
        Config.Language = "zh"; 

        //Step.1 Check Server Status
        yield return CheckServer();

        //Step.2 Check update
        downloader = NGUITools.AddMissingComponent<AssetsDownloader>(gameObject);
        yield return downloader.CheckDownload();

        //Step.3 [Optional] Download file
        yield return downloader.StartDowload();

        //step.4 [Optional] unzip zip packages
        yield return downloader.UnZip();

        if (StorageManager.Instance != null)
        {
            //Step.5 Load all masterdata (per game)
            yield return MainGameController.LoadBattleSetting();
        }
    }

    IEnumerator CheckServer()
    {
        string platform = "Android";
#if UNITY_IPHONE
			platform = "iOS";
#endif
        string api_version = string.Format("{0}{1}/api/?version={2}&platform={3}", APIPath.API_PROTO, APIPath.VERSION_DOMAIN, Config.BuildVersion, platform);
        Debug.LogFormat("Server:{0}", api_version);
        WWW checkVersion = new WWW(api_version);
        yield return checkVersion;

        if (string.IsNullOrEmpty(checkVersion.error))
        {
            if (!string.IsNullOrEmpty(checkVersion.text))
            {
                APIPath.API_SYS_PROPERTY = checkVersion.text;
            }

            if (!APIPath.API_SYS_PROPERTY.EndsWith("/"))
                APIPath.API_SYS_PROPERTY += "/";
            Debug.LogFormat("System:{0}", APIPath.API_SYS_PROPERTY);
            yield return StartCoroutine(QueryServerList());
        }
        else
        {
            yield return new WaitForSeconds(1f);    //wait for 1 second and check again
            yield return StartCoroutine(CheckServer());
        }

        yield break;
    }

    IEnumerator QueryServerList()
    {
        messageLabel.text = "Update Server List...";

        Hashtable param = new Hashtable();
        param.Add("ide", "5.2");
        param.Add("app", Config.AppVersion);
        param.Add("build", Config.BuildVersion);
        param.Add("lang", Config.Language);

        bool wait = true;
        APIRequest.APICall(APIPath.SystemProperty, NetworkHandler.HTTP_METHOD_GET, param,
            (JSONNode json) =>
            {
                ServerSettingManager.Instance.announcementLink = (string)json["announcement_url"];
                APIRequester.Instance.SetServers(json);

                Config.Languages.Clear();

                if (json["languages"] != null)
                {                    
                    foreach (var key in json["languages"].Keys)
                    {
                        Config.Languages[key] = json["languages"][key].Value;
                    }
                }
                if (Config.Languages.Count <= 0)
                {
                    Config.Languages["zh"] = "繁體中文";
                    Config.Languages["en"] = "English";
                }

                wait = false;
            }, () => {
                messageLabel.text = "Error in UpdateServerList";
                wait = false;
            });

        yield return new WaitForSeconds(3f);
        while (wait)
        {
            yield return new WaitForSeconds(1f);
        }

        yield break;
    }

    void Update()
    {
        if(PVPReplayTVStateMachine.instance.currentState is ReplayPlayerInitState)
        {
            ReplayPlayerInitState state = (ReplayPlayerInitState)PVPReplayTVStateMachine.instance.currentState;

            if (messageLabel && inputGroup)
            {
                inputGroup.SetActive(false);
            }
        }
        else if(PVPReplayTVStateMachine.instance.currentState is ReplayPlayerStartBattleState)
        {
            if (messageLabel && inputGroup)
            {
                messageLabel.text = "Ready to go";
                inputGroup.SetActive(true);
            }
        }
    }

    public void OnBattleIdSubmit(string battleId)
    {
        Hashtable param = new Hashtable();
        param["replay_id"] = battleId;
        param["prefix"] = serverList.value;

        PVPReplayTVStateMachine.instance.handleInput(param);
    }

    public void OnServerSelected(string selecedServer)
    {
        Debug.Log("selected： " + selecedServer);

        serverPrefixLable.text = selecedServer;

        var data = ServerSettingManager.Instance.dict_AllAPIServer.FindValue(x => x.Value.prefix == selecedServer);

        if (data != null)
        {
            //相当于直接连接指定的服务器的api
            APIRequester.Instance.ChangeTargetApiServer(data.apiDomain);

            APIRequester.Instance.ChangeTargetApiServer(data.serverGroup);

            MainGameController.RunningGame.playerInfo = new PlayerData();
            MainGameController.RunningGame.playerInfo.ServerPrefix = data.prefix;
            //因为全100推图用不到临时的Player数据，所以直接忽略连接一个服务器里已有的玩家，这里随便写一个ID给个空对象就行了
            MainGameController.RunningGame.playerInfo.UserID = data.prefix + "0000000001";
        }
    }
}
