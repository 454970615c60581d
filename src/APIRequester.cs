using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using System.Security.Cryptography;
using SimpleJSON;

public class APIRequester : NetworkHandler
{

    private static bool _petInited = false;
    public static bool showNoNetworkPopup = false;
    public string AppSignature_String = string.Empty;
    public List<APICallSetting> apiSettingList = new List<APICallSetting>();
    private OnAPISuccessResponse _onSuccess;
    private OnAPIFailedResponse _onFailed;
    public static string cookies = string.Empty;
    public static string session = string.Empty;

    public List<string> _apiServerList = new List<string>();
    public List<string> _coopServerList = new List<string>();

    private static APIRequester _instance;
    public static bool isActive
    {
        get
        {
            return _instance != null;
        }
    }

    public static APIRequester Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(APIRequester)) as APIRequester;
                if (_instance == null)
                {
                    GameObject obj = new GameObject("_apirequester");
                    DontDestroyOnLoad(obj);
                    _instance = obj.AddComponent<APIRequester>();
                }
            }
            return _instance;
        }
    }

    public class Package
    {
        public string channel;
        public string url;
        public string fa = "SIGN_SALT_A_PLACEHOLDER";
        public string fb = "SIGN_SALT_B_PLACEHOLDER";
        public string fc = "SIGN_SALT_C_PLACEHOLDER";

        public Package(string channel, string url)
        {
            this.channel = channel;
            this.url = url;
        }
        public byte[] GetSignatures()
        {
#if UNITY_EDITOR || UNITY_IOS
            return new byte[0];
#elif UNITY_ANDROID

            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

            string packageName = currentActivity.Call<string>("getPackageName");
            AndroidJavaObject sigObj = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, packageManager.GetStatic<int>("GET_SIGNATURES"));
            AndroidJavaObject[] signatures = sigObj.Get<AndroidJavaObject[]>("signatures");
            byte[] pKey = new byte[0];

            if (signatures != null && signatures.Length > 0)
            {
                pKey = signatures[0].Call<byte[]>("toByteArray");
            }
            return pKey;
#else
            return new byte[0];
#endif

        }
        private string HashString(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashedByte = md5.ComputeHash(buffer);
                for (int i = 0; i < hashedByte.Length; i++)
                {
                    sb.Append(hashedByte[i].ToString("x2"));
                }
            }
            return sb.ToString();
        }
        public override string ToString()
        {
            string pKey = HashString(GetSignatures());
            return Utility.sha1Hashed(string.Format("{0}{1}{2}{3}{4}{5}"
                                                    , channel
                                                    , GameTime.Instance.ServerUnixForCountDown
                                                    , pKey
                                                    , fb
                                                    , fc
                                                    , fa
                                                    , url
                                                    ));
        }
    }
    public Package pack;

    public delegate void OnAPISuccessResponse(JSONNode responseJSONNode);
    public delegate void OnAPINeedUpdateResponse(JSONNode responseNode);
    public delegate void OnAPIFailedResponse(WWW www, APIError apiError);

    public APIRequester()
    {

    }

    float forceDelay;
    public bool isCalling;
    public bool letBackLanding;

    public APIRequest currentAPIRequest;

    public void Update()
    {
        if (currentAPIRequest == null && apiSettingList.Count > 0)
        {
            var setting = apiSettingList[0];
            currentAPIRequest = setting.apiRequest;
            isCalling = true;
            StartCoroutine(SendRequest(currentAPIRequest, setting.onSuccess, setting.onFailed, setting.onDataModified, setting.timeout, setting.retry));
        }
    }

    public void SetServers(JSONNode node)
    {
        if (node["server_list"] != null)
        {
            ServerSettingManager.Instance.dict_AllAPIServer.Clear();
            ServerSettingManager.Instance.dict_AllSocketServer.Clear();
            ServerSettingManager.Instance.dict_AllChatSocketServer.Clear();
            foreach (JSONNode childNode in node["server_list"].AsArray)
            {
                ServerData server = new ServerData(childNode);
                if (server != null)
                {
                    if (server.isAPIServer)
                    {
                        ServerSettingManager.Instance.dict_AllAPIServer.Add(server.id, server);
                    }
                    else if (server.isSocketServer)
                    {
                        ServerSettingManager.Instance.dict_AllSocketServer.Add(server.id, server);
                    }
                    else if (server.isChatSocketServer)
                    {
                        ServerSettingManager.Instance.dict_AllChatSocketServer.Add(server.id, server);
                    }
                }

            }

            JSONArray childNodes = node["server_list"].AsArray;
            List<string> apiServer = new List<string>();
            List<string> coopServer = new List<string>();

            for (int i = 0; i < childNodes.Count; i++)
            {
                if (childNodes[i]["api_domain"] != null && childNodes[i]["name"] != null)
                {
                    string _type = childNodes[i]["server_type"].Value;
                    string _path = childNodes[i]["api_domain"].Value;

                    switch (_type)
                    {
                        case "0":
                            apiServer.Add(_path);
                            break;
                        case "1":
                            coopServer.Add(_path);
                            break;
                        case "2":
                            break;
                        default:
                            break;
                    }
                }
            }

            SetServers(apiServer, coopServer);
            ChangeServer();
        }
    }

    public void SetServers(List<string> apiServer, List<string> coopServer)
    {
        _apiServerList.Clear();
        _coopServerList.Clear();

        _apiServerList.AddRange(apiServer);
        _coopServerList.AddRange(coopServer);
    }

    public void ChangeServer()
    {
        if (_apiServerList.Count > 0)
        {
            APIPath.API_SUBSERVER_DOMAIN = APIPath.API_PROTO + _apiServerList.Random() + "/";
        }
        else
        {
            APIPath.API_SUBSERVER_DOMAIN = string.Empty;
        }

        if (_coopServerList.Count > 0)
        {
            APIPath.COOP_SERVER_DOMAIN = "ws://" + _coopServerList.Random() + "/socket.io/?EIO=4&transport=websocket";
        }
        else
        {
            APIPath.COOP_SERVER_DOMAIN = string.Empty;
        }

        if (ServerSettingManager.Instance.dict_AllChatSocketServer.Count > 0)
        {
            APIPath.CHAT_SERVER_DOMAIN = "ws://" + ServerSettingManager.Instance.dict_AllChatSocketServer.Random().apiDomain + "/socket.io/?EIO=4&transport=websocket";
        }
        else
        {
            APIPath.CHAT_SERVER_DOMAIN = string.Empty;
        }

        Utility.Trace("API Server Url: " + APIPath.API_SUBSERVER_DOMAIN);
        Utility.Trace("Coop Server Url: " + APIPath.COOP_SERVER_DOMAIN);
        Utility.Trace("Chat Server Url: " + APIPath.CHAT_SERVER_DOMAIN);
    }

    public void ChangeTargetApiServer(string apiServer = "")
    {
        if (apiServer.Length > 0)
        {
            APIPath.API_SUBSERVER_DOMAIN = APIPath.API_PROTO + apiServer + "/";
        }

        Utility.Trace("API Server Url: " + APIPath.API_SUBSERVER_DOMAIN);
    }

    public void ChangeTargetApiServer(int group)
    {
        if (group == -1)
            return;

        foreach (KeyValuePair<int, ServerData> value in ServerSettingManager.Instance.dict_AllSocketServer)
        {
            if (value.Value.serverGroup == group)
            {
                APIPath.COOP_SERVER_DOMAIN = "ws://" + value.Value.apiDomain + "/socket.io/?EIO=4&transport=websocket";
                break;
            }
        }

        foreach (KeyValuePair<int, ServerData> value in ServerSettingManager.Instance.dict_AllChatSocketServer)
        {
            if (value.Value.serverGroup == group)
            {
                APIPath.CHAT_SERVER_DOMAIN = "ws://" + value.Value.apiDomain + "/socket.io/?EIO=4&transport=websocket";
                break;
            }
        }

        Utility.Trace("Coop Server Url: " + APIPath.COOP_SERVER_DOMAIN);
        Utility.Trace("Chat Server Url: " + APIPath.CHAT_SERVER_DOMAIN);
    }

    public void SetupCrashReport()
    {
        if (!Application.isEditor)
        {
        }
    }
    public void SendAPIRequestWithResponse(APIRequest apiRequest, OnAPISuccessResponse onSuccess, OnAPIFailedResponse onFailed, OnAPINeedUpdateResponse onDateModified = null, float timeout = 10f, bool shouldRetry = false)
    {
        int retry = 0;

        if (apiRequest._method.Equals(NetworkHandler.HTTP_METHOD_GET))
        {
            if (shouldRetry || Config.Data.apiGetShouldRetry)
            {
                retry = Config.Data.apiGetRetry;
                apiRequest.autoRetry = true;
            }
        }

        if (apiRequest._method.Equals(NetworkHandler.HTTP_METHOD_POST))
        {
            if (shouldRetry || Config.Data.apiPostShouldRetry)
            {
                retry = Config.Data.apiPostRetry;
            }

            apiRequest.autoRetry = false;
        }

        apiRequest.shouldRetry = retry > 0;

        if (apiRequest.isBackground)
        {
            apiRequest.dontShowError = true;
            apiRequest.shouldRetry = apiRequest.autoRetry = false;
            StartCoroutine(SendRequest(apiRequest, onSuccess, onFailed, onDateModified, timeout, retry));
        }
        else
        {
            apiSettingList.Add(new APICallSetting(apiRequest, onSuccess, onFailed, onDateModified, timeout, retry));
        }
    }

    protected IEnumerator SendRequest(APIRequest apiRequest, OnAPISuccessResponse onSuccess, OnAPIFailedResponse onFailed, OnAPINeedUpdateResponse onDateModified = null, float timeout = 10f, int retry = 30)
    {
        if (!apiRequest.isBackground)
        {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return new WaitForSeconds(2);
            }
        }

        float timeStart = Time.time;
        bool isTimeout = false;
        bool isFailResponse = false;
        string errorMessage = string.Empty;

        WWW www = null;

        forceDelay -= (Time.time - timeStart);
        if (forceDelay.CompareTo(0) > 0)
        {
            yield return new WaitForSeconds(forceDelay);
            forceDelay = 0;
        }

        if (!letBackLanding)
        {
            apiRequest.pack = new APIRequester.Package(Config.TalkingDataChannel + Config.BuildVersion, apiRequest._apiPath).ToString();
            apiRequest.time = GameTime.Instance.ServerUnixForCountDown.ToString();

            apiRequest.initialize();
            www = apiRequest._www;

            while (!www.isDone && !isFailResponse)
            {
                yield return null;
                errorMessage = www.error;
                isFailResponse |= !string.IsNullOrEmpty(errorMessage);
                if (!www.isDone)
                {
                    isFailResponse |= (Time.time - timeStart).CompareTo(timeout) >= 0;
                }
            }
        }

        if (!isFailResponse && www != null)
        {
            if (www.responseHeaders != null && www.responseHeaders.ContainsKey("SET-COOKIE"))
            {
                cookies = www.responseHeaders["SET-COOKIE"];
                string[] cookiesData = cookies.Split(';');
                foreach (string cookieString in cookiesData)
                {
                    int cookieSplitPosition = cookieString.IndexOf('=');
                    if (cookieSplitPosition > 0 && cookieSplitPosition < cookieString.Length - 1)
                    {
                        string key = cookieString.Substring(0, cookieSplitPosition);
                        string value = cookieString.Substring(cookieSplitPosition + 1);


                        if (key.Equals("PHPSESSID"))
                            session = value;

                    }
                }
            }

            if (Application.isEditor && apiRequest.saveLog)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("api:" + apiRequest._apiPath);
                sb.AppendLine("url:" + www.url);
                sb.AppendLine("status:" + www.responseHeaders["STATUS"]);
                sb.AppendLine(www.text);

                string filePath = Application.persistentDataPath + "/" + apiRequest.name + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";
                System.IO.File.WriteAllText(filePath, sb.ToString());
            }


            if (www.error == null && !letBackLanding)
            {
                JSONNode result = JSON.Parse(www.text);
                if (result != null)
                {
                    UIAlert alert = null;

                    bool newMessage = true;
                    if (result["server_time"] != null)
                    {
                        long newServerTime = result["server_time"].AsLong;
                        GameTime.Instance.SetServerTime(newServerTime);
                        if (newServerTime < GameTime.Instance.ServerUnixForCountDown)
                        {
                            newMessage = false;
                        }
                    }

                    if (result["success"].AsBool)
                    {
                        if (result["timeZone"] != null)
                        {
                            GameTime.Instance.SetTimezone(result["timeZone"].AsInt);
                        }

                        JSONNode responseJSONNode = result["response"];
                        if (responseJSONNode != null)
                        {
                            if (responseJSONNode["timeZone"] != null)
                            {
                                GameTime.Instance.SetTimezone(responseJSONNode["timeZone"].AsInt);
                            }

                            SuccessProcess(responseJSONNode, newMessage);
                            if (result["response_type"] != null)
                            {
                                APIResponseCode responseCode = (APIResponseCode)result["response_type"].AsInt;
                                switch (responseCode)
                                {
                                    case APIResponseCode.NeedUpdate:
                                        if (onDateModified != null)
                                        {
                                            if (apiRequest.dontShowDataOutOfSync)
                                            {
                                                onDateModified(responseJSONNode);
                                            }
                                            else
                                            {
                                                Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("dataOutOfSync"), string.Empty, delegate ()
                                                {
                                                    onDateModified(responseJSONNode);
                                                }, NGUIText.Alignment.Center, 0);
                                            }
                                        }
                                        else if (onFailed != null)
                                        {
                                            onFailed(www, new APIError(APIErrorCode._UNEXPECTED_API_RESPONSE, "Data Mismatch"));
                                        }
                                        break;
                                    default:
                                        onSuccess(responseJSONNode);
                                        break;
                                }
                            }
                            else
                            {
                                onSuccess(responseJSONNode);
                            }

                        }
                        RemoveCurrentAPIRequest(apiRequest);
                    }
                    else
                    {
                        APIError apiError;
                        apiError.code = (APIErrorCode)result["error_code"].AsInt;
                        apiError.message = Localization.Get(result["error_code"].Value + "_" + result["error_message"].Value);
                        if (onFailed != null)
                        {
                            onFailed(www, apiError);
                        }

                        isTimeout = true;
                        retry = 0;
                        if (!apiRequest.dontShowError)
                        {
                            if (apiError.code == APIErrorCode._REQUIRE_LOGIN
                                || apiError.code == APIErrorCode._REQUIRE_RELOGIN)
                            {
                                letBackLanding = true;
                                if (Application.loadedLevel == 1)
                                {
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                    {
                                        forceDelay = UnityEngine.Random.Range(10f, 20f);
                                        letBackLanding = false;
                                        RemoveCurrentAPIRequest(apiRequest);
                                    }, NGUIText.Alignment.Center, 0);
                                }
                                else
                                {
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                    {
                                        MainGameController.ReloginUser(false);
                                        RemoveCurrentAPIRequest(apiRequest);
                                        letBackLanding = false;
                                    }, NGUIText.Alignment.Center, 5);
                                }

                                alert.panel.depth = (int)MessageDepth.MessageBox;
                                alert.panel.sortingOrder = (int)MessageDepth.MessageBox;
                            }
                            else if (apiError.code == APIErrorCode._UNDER_MAINTENANCE)
                            {
                                if (result["announcement_url"] != null)
                                {
                                    ServerSettingManager.Instance.announcementLink = (string)result["announcement_url"];
                                }
                                if (result["announcement_settings"] != null)
                                {
                                    AnnouncementManager.instance.GetAnnouncementData(result["announcement_settings"]);
                                }

                                if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game_Login")
                                {
                                    letBackLanding = true;
                                    apiError.message = result["error_message"].Value;

                                    LoginManager.instance.isMaintenance = true;
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                    {
                                        LoginManager.instance.OnAnnouncementClick(null);
                                        RemoveCurrentAPIRequest(apiRequest);
                                        letBackLanding = false;
                                    }, NGUIText.Alignment.Center, 0);

                                    alert.panel.depth = (int)MessageDepth.MessageBox;
                                    alert.panel.sortingOrder = (int)MessageDepth.MessageBox;
                                }
                                else
                                {

                                    letBackLanding = true;
                                    apiError.message = result["error_message"].Value;
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                    {
                                        MainGameController.ReloginUser(false);
                                        RemoveCurrentAPIRequest(apiRequest);
                                        letBackLanding = false;
                                    }, NGUIText.Alignment.Center, 0);

                                    alert.panel.depth = (int)MessageDepth.MessageBox;
                                    alert.panel.sortingOrder = (int)MessageDepth.MessageBox;
                                }
                            }
                            else if (apiError.code == APIErrorCode._USER_NOT_IN_GUILD)
                            {
                                PlayerData playerData = MainGameController.RunningGame.playerInfo;
                                bool isGuildDataExist = !(playerData.guildData == null);
                                playerData.guildData = null;
                                if (MainSceneController.Instance != null && MainSceneController.Instance.currentPage == MenuPageEnum.Guild)
                                {
                                    MainSceneController.Instance.OnClick_PageGuild(true);
                                }

                                if (isGuildDataExist)
                                {
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("removedFromGuild"), string.Empty, delegate ()
                                    {
                                        RemoveCurrentAPIRequest(apiRequest);
                                    }, NGUIText.Alignment.Center, 0);
                                }
                                else //从未加入过公会
                                {
                                    RemoveCurrentAPIRequest(apiRequest);
                                }

                            }
                            else if (apiError.code == APIErrorCode._ACCOUNT_SUSPEND_ALREADY)
                            {
                                if (result["permanent_suspended"] != null)
                                {
                                    int permanent = result["permanent_suspended"].AsInt;
                                    if (permanent == 0)//temp ban
                                    {
                                        alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get(apiError.message + "_" + permanent) + "\n" + (string)result["suspend_period_from"] + " to " + (string)result["suspend_period_to"], string.Empty, delegate ()
                                        {
                                            RemoveCurrentAPIRequest(apiRequest);
                                        }, NGUIText.Alignment.Center, 0);
                                        alert.buttonConfirm.gameObject.SetActive(false);
                                    }
                                    else if (permanent == 1) //permanent ban
                                    {
                                        alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get(apiError.message + "_" + permanent), string.Empty, delegate ()
                                        {
                                            RemoveCurrentAPIRequest(apiRequest);
                                        }, NGUIText.Alignment.Center, 0);
                                        alert.buttonConfirm.gameObject.SetActive(false);
                                    }
                                }
                                else //未知错误
                                {
                                    alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                    {
                                        RemoveCurrentAPIRequest(apiRequest);
                                    }, NGUIText.Alignment.Center, 0);
                                }
                            }
                            else
                            {
                                alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                                {
                                    RemoveCurrentAPIRequest(apiRequest);
                                }, NGUIText.Alignment.Center, 0);
                            }
                        }
                        else
                        {
                            RemoveCurrentAPIRequest(apiRequest);
                        }
                    }

                    if (alert != null && SceneLoading.isShowLoading)
                    {
                        Utility.ResetRenderOrder(alert.gameObject, 12000, true);
                    }
                }
                else
                {
                    isFailResponse = true;
                }
            }
        }
        if (www != null)
        {
            www.Dispose();
        }

        if (letBackLanding)
        {
            RemoveCurrentAPIRequest(apiRequest);
        }
        else if (isFailResponse || isTimeout)
        {
            //only automatic retry on network error and timeout
            if (!isTimeout && apiRequest.autoRetry && apiRequest.shouldRetry && retry > 0)
            {
                float remainTime = timeout - (Time.time - timeStart);
                if (remainTime.CompareTo(0) > 0)
                {
                    yield return new WaitForSeconds(remainTime);
                }

                StartCoroutine(SendRequest(apiRequest, onSuccess, onFailed, onDateModified, timeout, --retry));
            }
            else //manual retry or error
            {
                if (isFailResponse)
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        errorMessage = Localization.Get("network_error");
                    }
                    else if (!isTimeout)
                    {
                        errorMessage = Localization.Get("unknown_error");
                    }

                    APIError apiError = new APIError();

                    apiError.code = APIErrorCode._INTERNET_CONNECTION_ERROR;
                    apiError.message = !string.IsNullOrEmpty(errorMessage) ? errorMessage : Localization.Get("unknown_error");
                    var onFailCallBack = new System.Action(() =>
                    {
                        if (onFailed != null)
                        {
                            onFailed(www, apiError);
                        }

                        RemoveCurrentAPIRequest(apiRequest);
                    });

                    if (isTimeout)
                    {
                        if (!apiRequest.dontShowError)
                        {
                            UIAlert alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, onFailCallBack, NGUIText.Alignment.Center, 0);
                            alert.transform.parent = UIAlert.uiAPIPanel.transform;
                        }
                        else
                        {
                            onFailCallBack();
                        }
                    }
                    else if (!showNoNetworkPopup && !apiRequest.dontShowError)
                    {
                        UIAlert alert = Utility.ShowAlertMessageBox(Localization.Get("notice"), apiError.message, string.Empty, delegate ()
                        {
                            showNoNetworkPopup = false;
                            if (apiRequest.shouldRetry)
                            {
                                StartCoroutine(SendRequest(apiRequest, onSuccess, onFailed, onDateModified, timeout, retry: 0));
                            }
                            else
                            {
                                onFailCallBack();
                            }
                        }, NGUIText.Alignment.Center, 0);

                        alert.transform.parent = UIAlert.uiAPIPanel.transform;
                        showNoNetworkPopup = true;
                    }
                    else
                    {
                        onFailCallBack();
                    }
                }
            }
        }
    }

    public void RemoveAllRequest()
    {
        apiSettingList = new List<APICallSetting>();
        currentAPIRequest = null;
    }

    public void RemoveCurrentAPIRequest(APIRequest apiRequest)
    {
        if (apiRequest != null && currentAPIRequest == apiRequest)
        {
            int indexRemove = -1;
            for (int i = 0; i < apiSettingList.Count; i++)
            {
                if (apiSettingList[i].apiRequest == currentAPIRequest)
                {
                    indexRemove = i;
                    break;
                }
            }
            if (indexRemove >= 0)
            {
                apiSettingList.RemoveAt(indexRemove);
            }
            currentAPIRequest = null;
        }

        isCalling = apiSettingList.Count > 0;
    }

    public static bool checkSettingVersion(string versionKey, JSONNode node)
    {
        bool isNewVersion = false;

        if (node != null)
        {
            if (Config.CurrentSetting[versionKey] == null || Config.CurrentSetting[versionKey].Value != node.Value)
            {
                Config.CurrentSetting[versionKey] = node;
                isNewVersion = true;
            }
        }

        return isNewVersion;
    }

    static void UpdateInitSettings(JSONNode responseJSONNode, bool newMessage = true)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kSysConfigVersion, responseJSONNode["sver"]);

        if (responseJSONNode["init_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kSysConfig] = responseJSONNode["init_setting"];

            if (responseJSONNode["init_setting"]["morning_reset_time"] != null)
            {
                GameTime.Instance.SetDailyResetTime(TimeSpan.Parse(responseJSONNode["init_setting"]["morning_reset_time"]));
            }

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["sver"] != null)
        {
            if (isNewVersion || !ServerSettingManager.Instance.Inited)
            {
                ServerSettingManager.Instance.Inited = true;

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_time"] != null)
                {
                    ServerSettingManager.Instance.APRegenTime = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_time"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_unit"] != null)
                {
                    ServerSettingManager.Instance.APRegenUnit = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_ap_restore_unit"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_time"] != null)
                {
                    ServerSettingManager.Instance.BPRegenTime = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_time"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_unit"] != null)
                {
                    ServerSettingManager.Instance.BPRegenUnit = Config.CurrentSetting[ConfigKey.kSysConfig]["sys_bp_restore_unit"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["revive_cost"] != null)
                {
                    ServerSettingManager.Instance.battleReviveCost = Config.CurrentSetting[ConfigKey.kSysConfig]["revive_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_count"] != null)
                {
                    ServerSettingManager.Instance.battleMission = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_mission_count"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"] != null)
                {
                    ServerSettingManager.Instance.guild_boss_start_hour = Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"]["guild_boss_start_hour"].Value;
                    ServerSettingManager.Instance.guild_boss_end_hour = Config.CurrentSetting[ConfigKey.kSysConfig]["guild_boss_setting"]["guild_boss_end_hour"].Value;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["max_player_level"] != null)
                {
                    ServerSettingManager.Instance.maxRank = Config.CurrentSetting[ConfigKey.kSysConfig]["max_player_level"].AsInt;
                }

                JSONNode signInSetting = Config.CurrentSetting[ConfigKey.kSysConfig]["sign_in_setting"];
                if (signInSetting != null)
                {
                    foreach (KeyValuePair<string, JSONNode> eventSetting in signInSetting.JSONDict)
                    {
                        ServerSettingManager.Instance.dict_AllSignInEventInfo[eventSetting.Key] = new SignInEventData(eventSetting.Value);
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"] != null)
                {
                    ServerSettingManager.Instance.pvp_challenge_cooldown = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_challenge_cooldown"].AsInt;
                    ServerSettingManager.Instance.pvp_refresh_cap = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_cap"].AsInt;
                    ServerSettingManager.Instance.pvp_refresh_gem_cost = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_gem_cost"].AsInt;
                    ServerSettingManager.Instance.pvp_refresh_opponent_limit = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refresh_opponent_limit"].AsInt;
                    ServerSettingManager.Instance.pvp_round_limit = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_round_limit"].AsInt;
                    ServerSettingManager.Instance.pvp_reset_cd_cost = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_clear_battle_cd_gems"].AsInt;
                    foreach (string key in Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refill_settings"].Keys)
                    {
                        ServerSettingManager.Instance.pvp_refill_cost_dict[key] = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_refill_settings"][key]["refill_cost"].AsInt;
                    }

                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_node_server_verify"] != null)
                    {
                        ServerSettingManager.Instance.usePVPVerify = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_setting"]["pvp_node_server_verify"].AsInt == 1;
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["progression_setting"] != null)
                {
                    ServerSettingManager.Instance.dict_ProgressionSetting = new Dictionary<int, ProgressionSetting>();
                    foreach (KeyValuePair<string, JSONNode> c in Config.CurrentSetting[ConfigKey.kSysConfig]["progression_setting"].JSONDict)
                    {
                        ProgressionSetting pro = new ProgressionSetting(c.Value);
                        ServerSettingManager.Instance.dict_ProgressionSetting.Add(pro.id, pro);
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["progression_rank_setting"] != null)
                {
                    ServerSettingManager.Instance.dict_ProgressionRankSetting = new Dictionary<int, ProgressionRankSetting>();
                    foreach (KeyValuePair<string, JSONNode> c in Config.CurrentSetting[ConfigKey.kSysConfig]["progression_rank_setting"].JSONDict)
                    {
                        ProgressionRankSetting pro = new ProgressionRankSetting(c.Value);
                        ServerSettingManager.Instance.dict_ProgressionRankSetting.Add(pro.id, pro);
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["show_addon_banner"] != null)
                {
                    ServerSettingManager.Instance.showAddonBanner = (Config.CurrentSetting[ConfigKey.kSysConfig]["show_addon_banner"].AsInt == 1) ? true : false;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["redeem_state"] != null)
                {
                    ServerSettingManager.Instance.showGiftCodeInput = (Config.CurrentSetting[ConfigKey.kSysConfig]["redeem_state"].AsInt == 1) ? true : false;
                }

                ServerSettingManager.Instance.fbShareContentLink = Config.CurrentSetting[ConfigKey.kSysConfig]["fb_share_link"].Value;
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["fb_page"] != null)
                {
                    ServerSettingManager.Instance.csContentLink = Config.CurrentSetting[ConfigKey.kSysConfig]["fb_page"].Value;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["enable_coop"] != null)
                {
                    Config.coopEnable = Config.CurrentSetting[ConfigKey.kSysConfig]["enable_coop"].AsInt == 1;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["user_chapter_battle_id"] != null)
                {
                    ServerSettingManager.Instance.dict_MoveNextChapterBattle = new Dictionary<int, string>();
                    foreach (JSONNode aChapter in Config.CurrentSetting[ConfigKey.kSysConfig]["user_chapter_battle_id"].AsArray)
                    {
                        foreach (KeyValuePair<string, JSONNode> fromStageChapter in aChapter.JSONDict)
                        {
                            int toChapter = int.Parse(fromStageChapter.Value.Value);
                            ServerSettingManager.Instance.dict_MoveNextChapterBattle.Add(toChapter, fromStageChapter.Key);
                            if (toChapter > ServerSettingManager.Instance.finalChapterId)
                                ServerSettingManager.Instance.finalChapterId = toChapter;
                        }
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["final_group_id"] != null)
                {
                    ServerSettingManager.Instance.finalGroupId = Config.CurrentSetting[ConfigKey.kSysConfig]["final_group_id"].AsInt;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_speed_up_minute_factor"] != null)
                {
                    ServerSettingManager.Instance.exploreBoostTimeFactor = Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_speed_up_minute_factor"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_speed_up_gem_per_minute_factor"] != null)
                {
                    ServerSettingManager.Instance.exploreBoostCost = Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_speed_up_gem_per_minute_factor"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["unlock_explore_rank"] != null)
                {
                    ServerSettingManager.Instance.exploreUnlockRank = Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["unlock_explore_rank"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_reset_cost"] != null)
                {
                    ServerSettingManager.Instance.exploreRefreshCost = Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_reset_cost"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_default_daily_explore_limit"] != null)
                {
                    ServerSettingManager.Instance.exploreDailyLimit = Config.CurrentSetting[ConfigKey.kSysConfig]["explore_setting"]["explore_default_daily_explore_limit"].AsInt;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["use_item_gacha_box_max_limit"] != null)
                {
                    ServerSettingManager.Instance.itemUseLimit = Config.CurrentSetting[ConfigKey.kSysConfig]["use_item_gacha_box_max_limit"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["use_item_ap_potion_max_limit"] != null)
                {
                    ServerSettingManager.Instance.apItemUseLimit = Config.CurrentSetting[ConfigKey.kSysConfig]["use_item_ap_potion_max_limit"].AsInt;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["expedition_cost_per_minute"] != null)
                {
                    ServerSettingManager.Instance.expeditionSpeedCostPerMin = Config.CurrentSetting[ConfigKey.kSysConfig]["expedition_cost_per_minute"].AsInt;
                }
                if (Config.CurrentSetting[ConfigKey.kSysConfig]["expedition_time_per_ap"] != null)
                {
                    ServerSettingManager.Instance.expeditionTimePerAP = Config.CurrentSetting[ConfigKey.kSysConfig]["expedition_time_per_ap"].AsFloat;
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"] != null)
                {
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_max_limit_per_request"] != null)
                    {
                        ServerSettingManager.Instance.sweepLimit = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_max_limit_per_request"].AsInt;
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_ticket_purchase_limit_per_request"] != null)
                    {
                        ServerSettingManager.Instance.sweepPurchaseValue = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_ticket_purchase_limit_per_request"].AsInt;
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_ticket_purchase_gem_cost"].AsArray != null)
                    {
                        ServerSettingManager.Instance.sweepPurchaseCost = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_sweep_setting"]["battle_sweep_ticket_purchase_gem_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"] != null)
                {
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_disarm_primary_cost"] != null)
                    {
                        ServerSettingManager.Instance.glyphDisarmCostItem = new RewardData(Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_disarm_primary_cost"]);
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_disarm_secondary_cost"] != null)
                    {
                        ServerSettingManager.Instance.glyphDisarmCostGem = new RewardData(Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_disarm_secondary_cost"]);
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_max_pet_slot"] != null)
                    {
                        ServerSettingManager.Instance.maxGlyphSlot = Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_max_pet_slot"].AsInt;
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_max_decompose_limit"] != null)
                    {
                        ServerSettingManager.Instance.maxGlyphDecompose = Config.CurrentSetting[ConfigKey.kSysConfig]["glyph_setting"]["glyph_max_decompose_limit"].AsInt;
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"] != null)
                {
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_reset_cost"].AsArray != null)
                    {
                        ServerSettingManager.Instance.pvpTowerResetCost = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_reset_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_difficulty_level_requirement"] != null)
                    {
                        var requirement = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_difficulty_level_requirement"].AsArray.Childs.ToArray();
                        if (requirement.Length >= 2)
                        {
                            ServerSettingManager.Instance.pvpTowerNormalUnlockLevel = requirement[0].AsInt;
                            ServerSettingManager.Instance.pvpTowerHardUnlockLevel = requirement[1].AsInt;
                        }
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_min_pet_number"] != null)
                    {
                        ServerSettingManager.Instance.pvpTowerPetPoolMinCount = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_min_pet_number"].AsInt;
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_battle_team_min_pet_number"] != null)
                    {
                        ServerSettingManager.Instance.pvpTowerBattleTeamPetMinCount = Config.CurrentSetting[ConfigKey.kSysConfig]["pvp_tower_setting"]["pvp_tower_battle_team_min_pet_number"].AsInt;
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["death_match_setting"] != null)
                {
                    DeathMatchManager.instance.Setup(Config.CurrentSetting[ConfigKey.kSysConfig]["death_match_setting"]);
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"] != null)
                {
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["reset_battle_cost"] != null)
                    {
                        ServerSettingManager.Instance.StageResetCost = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["reset_battle_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["daily_battle_reset_cost"] != null)
                    {
                        ServerSettingManager.Instance.dailyBattleResetCost = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["daily_battle_reset_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["daily_battle_enter_limit"] != null)
                    {
                        ServerSettingManager.Instance.dailyBattleEnterLimit = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["daily_battle_enter_limit"].AsInt;
                    }
                    if (Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["stage_battle_reset_cost"] != null)
                    {
                        ServerSettingManager.Instance.stageBattleResetCost = Config.CurrentSetting[ConfigKey.kSysConfig]["battle_setting"]["stage_battle_reset_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    }
                }

                if (Config.CurrentSetting[ConfigKey.kSysConfig]["companion_setting"] != null)
                {
                    JSONNode node = Config.CurrentSetting[ConfigKey.kSysConfig]["companion_setting"];
                    ServerSettingManager.Instance.companionEnergyRestoreTime = node["companion_training_energy_restore_time"].AsInt;
                    ServerSettingManager.Instance.companionEnergyRestoreUnit = node["companion_training_energy_restore_unit"].AsInt;
                    ServerSettingManager.Instance.companionEnergyResetCost = node["companion_purchase_training_energy_gem_cost"].AsArray.Childs.Select(x => x.AsInt).ToArray();
                    ServerSettingManager.Instance.companionEnergyResetUnit = node["companion_purchase_training_energy_restore_unit"].AsInt;
                }
            }
        }

        PlayerData playerData = MainGameController.RunningGame.playerInfo;
        if (responseJSONNode["sign_in_record"] != null && !responseJSONNode["sign_in_record"].Value.Equals("null"))
        {
            foreach (JSONNode eventRecord in responseJSONNode["sign_in_record"].AsArray)
            {
                if (eventRecord["setting_id"] != null)
                {
                    string eventId = eventRecord["setting_id"].Value;
                    SignInRecord validRecord = new SignInRecord(eventRecord);
                    playerData.signInRecord[eventId] = validRecord;
                    if (eventId.Equals("2"))
                    {
                        playerData.playerDailySignInRecord = validRecord;
                    }
                }
            }
        }

        if (responseJSONNode["mall_gem_record"] != null && responseJSONNode["mall_gem_record"]["purchase_record"] != null && !responseJSONNode["mall_gem_record"]["purchase_record"].Value.Equals("null"))
        {
            ServerSettingManager.Instance.firstPurchaseGemRecord = new List<string>();
            foreach (JSONNode node in responseJSONNode["mall_gem_record"]["purchase_record"].AsArray)
            {
                ServerSettingManager.Instance.firstPurchaseGemRecord.Add(node.Value);
            }
        }

        if (responseJSONNode["item_list"] != null)
        {
            foreach (var kv in responseJSONNode["item_list"].JSONDict)
            {
                string item_id = kv.Key;
                int val = kv.Value.AsInt;

                if (ServerSettingManager.Instance.dict_AllItemBaseInfo.ContainsKey(item_id))
                {
                    ItemData itemData = ServerSettingManager.Instance.dict_AllItemBaseInfo[item_id].Clone();
                    itemData.ItemQTY = val;
                    bool needCheckPrompt = false;
                    if (playerData.itemDict.ContainsKey(item_id))
                    {
                        if (playerData.itemDict[item_id].ItemQTY > val)
                        {
                            if (playerData.itemDict[item_id].Item_Type == ItemData.ItemType.evolute_item || playerData.itemDict[item_id].Item_Type == ItemData.ItemType.god_level_up_item)
                            {
                                if (MainSceneController.Instance != null && MainSceneController.Instance.charPromptRoot.transform.childCount == 1)
                                {
                                    needCheckPrompt = true;
                                }
                            }
                        }

                        if (playerData.itemDict[item_id].ItemQTY < val)
                        {
                            if (playerData.itemDict[item_id].Item_Type == ItemData.ItemType.evolute_item || playerData.itemDict[item_id].Item_Type == ItemData.ItemType.god_level_up_item)
                            {
                                if (MainSceneController.Instance != null && MainSceneController.Instance.charPromptRoot.transform.childCount != 1)
                                {
                                    needCheckPrompt = true;
                                }
                            }
                        }
                        playerData.itemDict[item_id].ItemQTY = val;
                    }
                    else
                    {
                        if (itemData.Item_Type == ItemData.ItemType.evolute_item || itemData.Item_Type == ItemData.ItemType.god_level_up_item)
                        {
                            if (MainSceneController.Instance != null && MainSceneController.Instance.charPromptRoot.transform.childCount != 1)
                            {
                                needCheckPrompt = true;
                            }
                        }
                        playerData.itemDict.Add(item_id, itemData);
                    }
                    if (needCheckPrompt)
                    {
                        MainSceneController.Instance.CheckCharactorPrompts(itemData.Item_Type == ItemData.ItemType.god_level_up_item, itemData.Item_Type == ItemData.ItemType.evolute_item);
                    }
                }
            }
            playerData.PlayerItemModified.OnNext(true);
        }

        if (responseJSONNode["glyph_list"] != null)
        {
            var userGlyphList = responseJSONNode["glyph_list"].AsArray.Childs.Select(x => new UserGlyph(x)).ToList();
            if (InfoManagerOf<UserGlyph>.instance.InfoMap.Count > 0)
            {
                for (var i = 0; i < userGlyphList.Count; i++)
                {
                    PlayerPrefs.SetInt("NewGlyphList." + userGlyphList[i].id, 1);
                }
            }
            InfoManagerOf<UserGlyph>.instance.AddOrUpdate(userGlyphList);
        }

        if (responseJSONNode["global_reward_data"] != null)
        {
            foreach (JSONNode data in responseJSONNode["global_reward_data"].AsArray.Childs)
            {
                GlobalRewardProgress progress = new GlobalRewardProgress(data);
                MainGameController.RunningGame.playerInfo.globalRewardProgress[progress.eventId] = progress;
            }
        }

        if (responseJSONNode["meta"] != null && responseJSONNode["meta"].Childs.Count() > 0)
        {
            MainGameController.RunningGame.playerInfo.UpdateMeta(responseJSONNode["meta"]);
        }

        if (responseJSONNode["me"] != null)
        {
            if (newMessage)
            {
                int oldLevel = MainGameController.RunningGame.playerInfo.Level;

                MainGameController.RunningGame.playerInfo.SetUserProfile(responseJSONNode["me"]);

                int newLevel = MainGameController.RunningGame.playerInfo.Level;

                MainGameController.RunningGame.quick_test_mode = PlayerPrefsX.GetBool(MainGameController.RunningGame.playerInfo.UserID + "_QT");

                // af event
                if (oldLevel > 0 && oldLevel < 10 && newLevel >= 10)
                {
                    Dictionary<string, string> eventValues = new Dictionary<string, string>();
                    eventValues.Add("af_level", "10");
                }
            }
        }

        playerData.SetPetList(responseJSONNode["pet_list_v2"]);
        playerData.SetGodPetList(responseJSONNode["pet_god_list"]);

        playerData.SetEventStageData(responseJSONNode);
        playerData.SetEventBattleData(responseJSONNode);
    }

    static void UpdatePetSettings(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kPetSettingVersion, responseJSONNode["pet_ver"]);

        if (responseJSONNode["pet_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kPetSetting] = responseJSONNode["pet_setting"];

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["pet_ver"] != null)
        {
            if (isNewVersion || ServerSettingManager.Instance.dict_AllPetBaseInfo.Count == 0)
            {
                ServerSettingManager.Instance.dict_AllPetBaseInfo.Clear();

                JSONNode petSettings = Config.CurrentSetting[ConfigKey.kPetSetting]["pet_setting"];

                if (petSettings != null)
                {
                    if (petSettings["max_quality"] != null)
                    {
                        ServerSettingManager.Instance.pet_quality_limit = petSettings["max_quality"].AsInt;
                    }

                    if (petSettings["max_star"] != null)
                    {
                        ServerSettingManager.Instance.pet_star_limit = petSettings["max_star"].AsInt;
                    }

                    if (petSettings["pet_level_limit"] != null)
                    {
                        ServerSettingManager.Instance.pet_level_limit = petSettings["pet_level_limit"].AsInt;
                    }

                    if (petSettings["pet_star"] != null && petSettings["pet_star"].AsArray != null)
                    {
                        foreach (JSONNode node in petSettings["pet_star"].AsArray)
                        {
                            ServerSettingManager.Instance.PetStarDataDict[node["id"].AsInt] = new PetStarData(node);
                        }
                    }

                    if (petSettings["pet_quality_advance_settings"] != null)
                    {
                        ServerSetingDefaultValue.QualityRequirement = new List<int[]>();

                        foreach (JSONNode node in petSettings["pet_quality_advance_settings"].AsArray)
                        {
                            ServerSetingDefaultValue.QualityRequirement.Add(new int[] { node["gold_required"].AsInt, node["level_requirement"].AsInt });
                        }
                    }

                    if (petSettings["pet_quality"] != null)
                    {
                        ServerSetingDefaultValue.PetQualityDataMapping = new Dictionary<int, PetQualityData>();

                        foreach (JSONNode node in petSettings["pet_quality"].AsArray)
                        {
                            ServerSetingDefaultValue.PetQualityDataMapping.Add(node["id"].AsInt, new PetQualityData(node["id"].AsInt, node["ability_addition"].AsFloat, node["active_skill_level"].AsInt));
                        }
                    }

                    if (petSettings["pet_clan_setting"] != null)
                    {
                        ServerSetingDefaultValue.PetQualityExtraValueProportionMapping = new Dictionary<int, Vector3>();

                        foreach (var kv in petSettings["pet_clan_setting"].JSONDict)
                        {
                            ServerSetingDefaultValue.PetQualityExtraValueProportionMapping.Add(kv.Value["clan_id"].AsInt, new Vector3(kv.Value["hp"].AsFloat, kv.Value["atk"].AsFloat, kv.Value["rhp"].AsFloat));
                        }
                    }

                    if (petSettings["pet_quality_extra_value"] != null)
                    {
                        ServerSetingDefaultValue.PetQualityExtraValueMapping = new Dictionary<GameEngine_Pet.Rarity, int[]>();

                        foreach (var kv in petSettings["pet_quality_extra_value"].JSONDict)
                        {
                            ServerSetingDefaultValue.PetQualityExtraValueMapping.Add((GameEngine_Pet.Rarity)int.Parse(kv.Key), kv.Value.Childs.Select(n => n.AsInt).ToArray());
                        }
                    }


                    if (petSettings["pet_glyph_settings"] != null)
                    {
                        InfoManagerOf<PetGlyphSetting>.instance.AddOrUpdate(petSettings["pet_glyph_settings"].JSONDict.Select(v => new PetGlyphSetting(v.Value)));
                    }

                    // --- 排名徽章
                    {
                        JSONNode rankingSetting = petSettings["ranking_setting"];

                        if (rankingSetting != null && rankingSetting.AsArray != null && rankingSetting.AsArray.Count > 0)
                        {
                            rankingSetting = rankingSetting.AsArray[0];

                            if (rankingSetting != null && !rankingSetting.Value.Equals("null"))
                            {
                                if (rankingSetting["atk_ranking"] != null && !rankingSetting["atk_ranking"].Value.Equals("null"))
                                {
                                    ServerSettingManager.Instance.Pet_Global_ATK__limit = rankingSetting["atk_ranking"].AsInt;
                                }

                                if (rankingSetting["hp_ranking"] != null && !rankingSetting["hp_ranking"].Value.Equals("null"))
                                {
                                    ServerSettingManager.Instance.Pet_Global_HP__limit = rankingSetting["hp_ranking"].AsInt;
                                }

                                if (rankingSetting["rhp_ranking"] != null && !rankingSetting["rhp_ranking"].Value.Equals("null"))
                                {
                                    ServerSettingManager.Instance.Pet_Global_RHP__limit = rankingSetting["rhp_ranking"].AsInt;
                                }
                            }
                        }
                    }

                    {
                        JSONNode ban = petSettings["pet_skill_complement"];
                        if (ban != null)
                        {
                            KizunaManager.Share.Reload(ban.ToString());
                        }
                    }

                    if (petSettings["pet_basic_info"] != null && petSettings["pet_basic_info_clan"] != null && petSettings["pet_basic_info_property"] != null)
                    {
                        foreach (KeyValuePair<string, JSONNode> pair in petSettings["pet_basic_info"].JSONDict)
                        {
                            GameEngine_Pet.CharacterBaseInfo_v2 petInfo = new GameEngine_Pet.CharacterBaseInfo_v2(pair.Value);
                            PetConfigData petConfigData = new PetConfigData(pair.Value);

                            JSONNode clanNodeArray = petSettings["pet_basic_info_clan"][petInfo.pet_id.ToString()];
                            petConfigData.AddClanData(clanNodeArray);
                            if (clanNodeArray != null)
                            {
                                petInfo.ClanList = new List<GameEngine_Pet.PetClan>();
                                foreach (JSONNode clanNode in clanNodeArray.AsArray)
                                {
                                    if (clanNode["clan_id"] != null)
                                    {
                                        int clanId = clanNode["clan_id"].AsInt;
                                        petInfo.ClanList.Add(GameEngine_Pet.PetClan.Get(clanId));
                                    }
                                }
                                if (petInfo.ClanList.Count <= 0)
                                {
                                    petInfo.ClanList.Add(GameEngine_Pet.PetClan.Get(1));
                                }
                            }

                            JSONNode propertyNodeArray = petSettings["pet_basic_info_property"][petInfo.pet_id.ToString()];
                            petConfigData.AddPropertyData(propertyNodeArray);
                            if (propertyNodeArray != null)
                            {
                                petInfo.PropertyList = new List<GameEngine_Pet.CharacterProperty>();
                                foreach (JSONNode propertyNode in propertyNodeArray.AsArray)
                                {
                                    if (propertyNode["property"] != null)
                                    {
                                        int propertyType = propertyNode["property"].AsInt;
                                        if (ServerSetingDefaultValue.CharacterPropertyMapping.ContainsKey(propertyType))
                                        {
                                            petInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[propertyType]);
                                        }
                                    }
                                }
                                if (petInfo.PropertyList.Count <= 0)
                                {
                                    petInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[1]);
                                }
                            }

                            ServerSettingManager.Instance.dict_AllPetBaseInfo[petInfo.pet_id] = petInfo;
                            GameEngine_Pet.PetConfigManager.instance.AddRecord(petConfigData);
                        }
                    }

                    if (petSettings["pet_cg_settings"] != null)
                    {
                        Dictionary<string, JSONNode> json = petSettings["pet_cg_settings"].JSONDict;
                        foreach (KeyValuePair<string, JSONNode> kv in json)
                        {
                            if (kv.Value != null)
                            {
                                PetConfigData cfg = GameEngine_Pet.PetConfigManager.instance.GetPetConfigData(kv.Key);
                                cfg.AddCgSettingData(kv.Value);
                            }
                        }
                    }

                    {
                        JSONNode expSetting = petSettings["pet_level_up_exp"];
                        ServerSettingManager.Instance.dict_AllPetLevelExpinfo.Clear();

                        if (expSetting != null)
                        {
                            foreach (KeyValuePair<string, JSONNode> n in expSetting.JSONDict)
                            {
                                try
                                {
                                    PetLevelExpData data = new PetLevelExpData(n.Value);
                                    ServerSettingManager.Instance.dict_AllPetLevelExpinfo[data.Level] = data;
                                }
                                catch (ArgumentException e)
                                {
                                    Utility.Trace(e);
                                }
                            }
                        }
                    }

                    {
                        JSONNode raritySetting = petSettings["pet_rarity_setting"];
                        ServerSettingManager.Instance.dict_AllPetRaritySettings.Clear();

                        if (raritySetting != null)
                        {
                            foreach (var rarityPair in raritySetting.JSONDict)
                            {
                                foreach (var levelPair in rarityPair.Value.JSONDict)
                                {
                                    GameEngine_Pet.Rarity rarity = (GameEngine_Pet.Rarity)int.Parse(rarityPair.Key);
                                    if (!ServerSettingManager.Instance.dict_AllPetRaritySettings.ContainsKey(rarity))
                                    {
                                        ServerSettingManager.Instance.dict_AllPetRaritySettings.Add(rarity, new Dictionary<int, PetRaritySetting>());
                                    }
                                    int level = int.Parse(levelPair.Key);
                                    ServerSettingManager.Instance.dict_AllPetRaritySettings[rarity].Add(level, new PetRaritySetting(levelPair.Value));
                                }
                            }
                        }
                    }

                    {
                        JSONNode recycleSetting = petSettings["pet_spirit_recycle_settings"];
                        ServerSettingManager.Instance.dict_SummonPetSpiritRecycle.Clear();
                        ServerSettingManager.Instance.dict_EventPetSpiritRecycle.Clear();
                        if (recycleSetting != null)
                        {
                            foreach (JSONNode recycleNode in recycleSetting.AsArray)
                            {
                                if (recycleNode["pet_type"].Value == "1")
                                {
                                    GameEngine_Pet.Rarity rarity = (GameEngine_Pet.Rarity)int.Parse(recycleNode["pet_rarity"]);
                                    ServerSettingManager.Instance.dict_SummonPetSpiritRecycle[rarity] = recycleNode["pet_spirit_point"].AsInt;
                                }
                                else if (recycleNode["pet_type"].Value == "2")
                                {
                                    GameEngine_Pet.Rarity rarity = (GameEngine_Pet.Rarity)int.Parse(recycleNode["pet_rarity"]);
                                    ServerSettingManager.Instance.dict_EventPetSpiritRecycle[rarity] = recycleNode["pet_spirit_point"].AsInt;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    static void UpdateItemSettings(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kItemSettingVersion, responseJSONNode["items_ver"]);

        if (responseJSONNode["item_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kItemSetting] = responseJSONNode["item_setting"];

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["items_ver"] != null)
        {
            if (isNewVersion || ServerSettingManager.Instance.dict_AllItemBaseInfo.Count == 0)
            {
                ServerSettingManager.Instance.dict_AllItemBaseInfo.Clear();

                JSONNode itemSetting = Config.CurrentSetting[ConfigKey.kItemSetting]["item_setting"];
                if (itemSetting != null)
                {
                    if (itemSetting["game_item"] != null)
                    {
                        foreach (KeyValuePair<string, JSONNode> n in itemSetting["game_item"].JSONDict)
                        {
                            try
                            {
                                ItemData data = new ItemData(n.Value);
                                ServerSettingManager.Instance.dict_AllItemBaseInfo[data.Item_id] = data;
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                {
                    JSONNode item = Config.CurrentSetting[ConfigKey.kItemSetting]["universial_spirit_settings"];
                    if (item != null)
                    {
                        ServerSettingManager.Instance.dict_UniversalSpiritInfo.Clear();
                        foreach (KeyValuePair<string, JSONNode> o in item.JSONDict)
                        {
                            UniversalSpiritData universialSpiritDat = new UniversalSpiritData(o.Value);
                            ServerSettingManager.Instance.dict_UniversalSpiritInfo.Add(universialSpiritDat.item_id, universialSpiritDat);
                        }
                    }

                    JSONNode guildSetting = Config.CurrentSetting[ConfigKey.kItemSetting]["guild_setting"];
                    if (guildSetting != null)
                    {
                        ServerSettingManager.Instance.SaveGuildSetting(guildSetting);
                    }

                    JSONNode mallBasicSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["mall_basic_settings"];
                    if (mallBasicSettings != null)
                    {
                        ServerSettingManager.Instance.dict_MallItemSetting = new Dictionary<int, MallItemSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in mallBasicSettings.JSONDict)
                        {
                            MallItemSetting mallItemSetting = new MallItemSetting(c.Value);
                            ServerSettingManager.Instance.dict_MallItemSetting.Add(mallItemSetting.id, mallItemSetting);
                        }
                    }

                    JSONNode mallPackageSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["mall_package_settings"];
                    if (mallPackageSettings != null)
                    {
                        ServerSettingManager.Instance.dict_MallPackageSetting = new Dictionary<int, MallPackageSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in mallPackageSettings.JSONDict)
                        {
                            MallPackageSetting packageSetting = new MallPackageSetting(c.Value);
                            ServerSettingManager.Instance.dict_MallPackageSetting.Add(packageSetting.id, packageSetting);
                        }
                    }

                    JSONNode mallPeriodPackageSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["mall_period_package_settings"];
                    if (mallPeriodPackageSettings != null)
                    {
                        ServerSettingManager.Instance.dict_MallPeriodPackageSetting = new Dictionary<int, MallPeriodPackageSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in mallPeriodPackageSettings.JSONDict)
                        {
                            MallPeriodPackageSetting packageSetting = new MallPeriodPackageSetting(c.Value);
                            ServerSettingManager.Instance.dict_MallPeriodPackageSetting.Add(packageSetting.id, packageSetting);
                        }
                    }

                    JSONNode subscriptSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["subscription_settings"];
                    if (subscriptSettings != null)
                    {
                        ServerSettingManager.Instance.dict_MallSubscribeSetting = new Dictionary<int, MallSubscribeSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in subscriptSettings.JSONDict)
                        {
                            MallSubscribeSetting subscribeSetting = new MallSubscribeSetting(c.Value);
                            ServerSettingManager.Instance.dict_MallSubscribeSetting.Add(subscribeSetting.id, subscribeSetting);
                        }
                    }

                    JSONNode currencyTypeSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["currency_type_settings"];
                    if (currencyTypeSettings != null)
                    {
                        ServerSetingDefaultValue.CurrencyTypeMapping.Clear();
                        foreach (KeyValuePair<string, JSONNode> c in currencyTypeSettings.JSONDict)
                        {
                            ServerSetingDefaultValue.CurrencyTypeMapping.Add(int.Parse(c.Key), c.Value.Value);
                        }
                    }

                    JSONNode selectBoxSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["select_box_settings"];
                    if (selectBoxSettings != null)
                    {
                        ServerSettingManager.Instance.dict_SelectBoxSetting = new Dictionary<string, List<RewardData>>();
                        foreach (KeyValuePair<string, JSONNode> n in selectBoxSettings.JSONDict)
                        {
                            List<RewardData> rewards = new List<RewardData>();
                            foreach (JSONNode item_pool in n.Value["item_pool"].AsArray)
                            {
                                rewards.Add(new RewardData(item_pool));
                            }
                            ServerSettingManager.Instance.dict_SelectBoxSetting[n.Key] = rewards;
                        }
                    }

                    JSONNode storeSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["store_settings"];
                    if (storeSettings != null)
                    {
                        ServerSettingManager.Instance.dict_StoreSetting = new Dictionary<string, StoreSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in storeSettings.JSONDict)
                        {
                            ServerSettingManager.Instance.dict_StoreSetting[c.Key] = new StoreSetting(c.Value);
                        }
                    }

                    JSONNode storeItemSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["store_item_settings"];
                    if (storeItemSettings != null)
                    {
                        ServerSettingManager.Instance.dict_StoreItemSetting = new Dictionary<string, StoreItemSetting>();
                        foreach (KeyValuePair<string, JSONNode> c in storeItemSettings.JSONDict)
                        {
                            ServerSettingManager.Instance.dict_StoreItemSetting[c.Key] = new StoreItemSetting(c.Value);
                        }
                    }

                    JSONNode storeItemPoolSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["store_item_pool_settings"];
                    if (storeItemPoolSettings != null)
                    {
                        ServerSettingManager.Instance.dict_StoreDiscountSetting = new Dictionary<string, Dictionary<string, StoreItemDiscountSetting>>();
                        foreach (KeyValuePair<string, JSONNode> c in storeItemPoolSettings.JSONDict)
                        {
                            Dictionary<string, StoreItemDiscountSetting> discount = new Dictionary<string, StoreItemDiscountSetting>();
                            foreach (KeyValuePair<string, JSONNode> d in c.Value.JSONDict)
                            {
                                discount[d.Key] = new StoreItemDiscountSetting(d.Value);
                            }
                            ServerSettingManager.Instance.dict_StoreDiscountSetting[c.Key] = discount;
                        }
                    }

                    JSONNode pvpTowerShopSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["pvp_tower_shop_settings"];
                    if (pvpTowerShopSettings != null)
                    {
                        ServerSettingManager.Instance.dict_PVPTowerShopSetting = new Dictionary<string, ShopItemData>();
                        foreach (KeyValuePair<string, JSONNode> c in pvpTowerShopSettings.JSONDict)
                        {
                            ServerSettingManager.Instance.dict_PVPTowerShopSetting[c.Key] = new ShopItemData(c.Value);
                        }
                    }

                    JSONNode wheelShopSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["wheel_shop_settings"];
                    if (wheelShopSettings != null)
                    {
                        InfoManagerOf<WheelShopItemSetting>.instance.AddOrUpdate(wheelShopSettings.JSONDict.SelectMany(x => x.Value.JSONDict.Select(r => new WheelShopItemSetting(r.Value))));
                    }

                    JSONNode deathMatchShopSettings = Config.CurrentSetting[ConfigKey.kItemSetting]["pvp_death_match_shop_settings"];
                    if (deathMatchShopSettings != null)
                    {
                        ServerSettingManager.Instance.dict_DeathMatchShopSetting = new Dictionary<string, ShopItemData>();
                        foreach (KeyValuePair<string, JSONNode> c in deathMatchShopSettings.JSONDict)
                        {
                            ServerSettingManager.Instance.dict_DeathMatchShopSetting[c.Key] = new ShopItemData(c.Value);
                        }
                    }

                    JSONNode global_event_settings = Config.CurrentSetting[ConfigKey.kItemSetting]["global_event_settings"];
                    if (global_event_settings != null)
                    {
                        InfoManagerOf<GlobalRewardSetting>.instance.AddOrUpdate(global_event_settings.JSONDict.Select(x => new GlobalRewardSetting(x.Value)));
                    }

                    JSONNode game_currency_settings = Config.CurrentSetting[ConfigKey.kItemSetting]["game_currency_settings"];
                    if (game_currency_settings != null)
                    {
                        ServerSettingManager.Instance.dict_GameCurrencySetting = new Dictionary<string, GameCurrencySetting>();
                        foreach (KeyValuePair<string, JSONNode> v in game_currency_settings.JSONDict)
                        {
                            ServerSettingManager.Instance.dict_GameCurrencySetting[v.Key] = new GameCurrencySetting(v.Value);
                        }
                    }
                }
            }
        }
    }

    private static void UpdateGlyphSetting(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kGlyphSettingVersion, responseJSONNode["glyph_ver"]);

        if (responseJSONNode["glyph_settings"] != null)
        {
            Config.CurrentSetting[ConfigKey.kGlyphSetting] = responseJSONNode["glyph_settings"];

            Config.saveCurrentSetting();
        }
        if (responseJSONNode["glyph_ver"] != null)
        {
            if (isNewVersion || InfoManagerOf<GlyphInfo>.instance.InfoMap.Count == 0)
            {
                JSONNode glyphSetting = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_settings"];
                foreach (var v in glyphSetting.JSONDict)
                {
                    InfoManagerOf<GlyphInfo>.instance.AddOrUpdate(new GlyphInfo(v.Value));
                }

                {
                    JSONNode glyphEffect = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_effect_settings"];
                    foreach (var v in glyphEffect.JSONDict)
                    {
                        InfoManagerOf<GlyphEffect>.instance.AddOrUpdate(new GlyphEffect(v.Value));
                    }

                    {
                        JSONNode levelupCosts = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_level_cost_settings"];
                        var levelupCost = levelupCosts.JSONDict.SelectMany(grade => grade.Value.JSONDict.SelectMany(star => star.Value.AsArray.Childs.Select(v => new GlyphLevelUpCostSetting(v))));
                        InfoManagerOf<GlyphLevelUpCostSetting>.instance.AddOrUpdate(levelupCost);
                    }
                    {
                        JSONNode levelupStats = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_level_stats_up_settings"];
                        var levelupStat = levelupStats.JSONDict.SelectMany(grade => grade.Value.JSONDict.SelectMany(pvp => pvp.Value.AsArray.Childs.SelectMany(effectType => effectType.JSONDict.Select(v => new GlyphLevelStatSetting(v.Value, int.Parse(pvp.Key))))));
                        InfoManagerOf<GlyphLevelStatSetting>.instance.AddOrUpdate(levelupStat);
                    }

                    {
                        JSONNode starups = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_starup_settings"];
                        InfoManagerOf<GlyphStarUpSetting>.instance.AddOrUpdate(starups.JSONDict.SelectMany(grade => grade.Value.JSONDict.Select(v => new GlyphStarUpSetting(v.Value))));
                    }

                    {
                        JSONNode decomposes = Config.CurrentSetting[ConfigKey.kGlyphSetting]["glyph_decompose_reward_settings"];
                        InfoManagerOf<GlyphDecomposeSetting>.instance.AddOrUpdate(decomposes.JSONDict.SelectMany(grade => grade.Value.JSONDict.SelectMany(star => star.Value.AsArray.Childs.Select(info => new GlyphDecomposeSetting(info)))));
                    }
                }
            }
        }
    }

    static void UpdatePetGodsSettings(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kPetGodSettingVersion, responseJSONNode["pet_god_ver"]);

        if (responseJSONNode["pet_god_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kPetGodSetting] = responseJSONNode["pet_god_setting"];

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["pet_god_ver"] != null)
        {
            if (isNewVersion || ServerSettingManager.Instance.dict_AllGodBaseInfo.Count == 0)
            {
                JSONNode petGodSettings = Config.CurrentSetting[ConfigKey.kPetGodSetting]["pet_god_setting"];

                if (petGodSettings != null)
                {
                    if (petGodSettings["max_god_star"] != null)
                    {
                        ServerSettingManager.Instance.god_star_limit = petGodSettings["max_god_star"].AsInt;
                    }

                    if (petGodSettings["pet_god_star"] != null)
                    {
                        ServerSetingDefaultValue.GodStarDataMapping = new Dictionary<int, GodStarData>();

                        foreach (KeyValuePair<string, JSONNode> kvp in petGodSettings["pet_god_star"].JSONDict)
                        {
                            ServerSetingDefaultValue.GodStarDataMapping.Add(int.Parse(kvp.Key), new GodStarData(kvp.Value["id"].AsInt, kvp.Value["star_spirit_need"].AsInt, kvp.Value["summon_star_spirit_need"].AsInt, kvp.Value["max_level"].AsInt));
                        }
                    }

                    if (petGodSettings["pet_god_skill_level"] != null)
                    {
                        ServerSetingDefaultValue.GodSkillActiveDataMapping = new Dictionary<int, GodSkillActiveData>();

                        foreach (KeyValuePair<string, JSONNode> kvp in petGodSettings["pet_god_skill_level"].JSONDict)
                        {
                            ServerSetingDefaultValue.GodSkillActiveDataMapping.Add(int.Parse(kvp.Key), new GodSkillActiveData(kvp.Value["pet_god_level"].AsInt
                                                                                                                                , kvp.Value["active_skill_level"].AsInt
                                                                                                                                , kvp.Value["passive_skill_level"].AsInt
                                                                                                                                , kvp.Value["resonance_skill_leve"].AsInt));
                        }
                    }

                    if (petGodSettings["pet_god_aura_settings"] != null)
                    {
                        ServerSetingDefaultValue.GodAbilityMapping = new Dictionary<int, float>();

                        foreach (KeyValuePair<string, JSONNode> kvp in petGodSettings["pet_god_aura_settings"].JSONDict)
                        {
                            ServerSetingDefaultValue.GodAbilityMapping.Add(kvp.Value["min_lvl"].AsInt, kvp.Value["effect"].AsInt / 100f);
                        }
                    }

                    {
                        JSONNode godBasicSetting = petGodSettings["pet_god_basic_info"];
                        JSONNode godBasicExtraSetting = petGodSettings["pet_god_basic_info_property"];

                        ServerSettingManager.Instance.dict_AllGodBaseInfo.Clear();

                        if (godBasicSetting != null && godBasicExtraSetting != null)
                        {
                            foreach (KeyValuePair<string, JSONNode> kvp in godBasicSetting.JSONDict)
                            {
                                GameEngine_Pet.GodBaseInfo godInfo = new GameEngine_Pet.GodBaseInfo(kvp.Value);

                                JSONNode propertyNodeArray = godBasicExtraSetting[godInfo.pet_id.ToString()];
                                if (propertyNodeArray != null)
                                {
                                    godInfo.PropertyList = new List<GameEngine_Pet.CharacterProperty>();
                                    foreach (JSONNode propertyNode in propertyNodeArray.AsArray)
                                    {
                                        if (propertyNode["property"] != null)
                                        {
                                            godInfo.PropertyList.Add(ServerSetingDefaultValue.CharacterPropertyMapping[propertyNode["property"].AsInt]);
                                        }
                                    }
                                }
                                else
                                {
                                    Utility.Trace("No Property in God [" + godInfo.pet_id + ". " + godInfo.Name + "]");
                                }

                                Utility.Trace(godInfo.ToString());
                                ServerSettingManager.Instance.dict_AllGodBaseInfo[godInfo.pet_id] = godInfo;
                                GameEngine_Pet.GodInfoManager.Instance.AddRecord(godInfo);
                            }
                        }

                        {
                            JSONNode godConsumSetting = petGodSettings["skill_consum_setting"];

                            if (godConsumSetting != null)
                            {
                                foreach (string godId in godConsumSetting.Keys)
                                {
                                    try
                                    {
                                        GameEngine_Pet.GodBaseInfo godBaseInfo = ServerSettingManager.Instance.dict_AllGodBaseInfo[godId];

                                        int r, b, g, y;
                                        r = b = g = y = 0;
                                        for (int i = 0; i < godConsumSetting[godId].Count; i++)
                                        {
                                            JSONNode node_value = godConsumSetting[godId][i]["value"];
                                            foreach (string key in node_value.Keys)
                                            {
                                                switch (key)
                                                {
                                                    case "1":
                                                        r = node_value[key].AsInt;
                                                        break;
                                                    case "2":
                                                        b = node_value[key].AsInt;
                                                        break;
                                                    case "3":
                                                        g = node_value[key].AsInt;
                                                        break;
                                                    case "4":
                                                        y = node_value[key].AsInt;
                                                        break;
                                                }
                                            }

                                            godBaseInfo.skillConsum[i] = new GameEngine_Pet.GodBaseInfo.SkillConsum()
                                            {
                                                runeR = r,
                                                runeB = b,
                                                runeG = g,
                                                runeY = y
                                            };
                                        }
                                        ServerSettingManager.Instance.dict_AllGodBaseInfo[godId] = godBaseInfo;

                                        GameEngine_Pet.GodInfoManager.Instance.AddRecord(godBaseInfo);
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    static void UpdateGachaSettings(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kGachaSettingVersion, responseJSONNode["gachapon_ver"]);

        if (responseJSONNode["gachapon_settings"] != null)
        {
            Config.CurrentSetting[ConfigKey.kGachaSetting] = responseJSONNode["gachapon_settings"];

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["gachapon_settings"] != null && responseJSONNode["gachapon_settings"]["step_down_event_settings"] != null)
        {
            GachaEventManager.instance.SetupGachaSetting(Config.CurrentSetting[ConfigKey.kGachaSetting]["step_down_event_settings"]);
        }

        if (responseJSONNode["gachapon_ver"] != null)
        {
            if (isNewVersion || ServerSettingManager.Instance.dict_GachaSettings == null)
            {
                ServerSettingManager.Instance.dict_GachaSettings = new Dictionary<int, DataDrawMachine>();

                JSONNode gachaSetting = Config.CurrentSetting[ConfigKey.kGachaSetting]["gachapon_settings"];

                if (gachaSetting != null)
                {
                    List<DataDrawMachine> dataDrawMachineList_Temp = new List<DataDrawMachine>();
                    foreach (var n in gachaSetting.JSONDict)
                    {
                        dataDrawMachineList_Temp.Add(new DataDrawMachine(n.Value));
                    }
                    dataDrawMachineList_Temp.Sort(delegate (DataDrawMachine x, DataDrawMachine y)
                    {
                        return x.Sorting.CompareTo(y.Sorting);
                    });

                    for (int i = 0; i < dataDrawMachineList_Temp.Count; i++)
                    {
                        ServerSettingManager.Instance.dict_GachaSettings[dataDrawMachineList_Temp[i].MachineID] = dataDrawMachineList_Temp[i];
                    }
                }
            }
        }
    }

    static void UpdateSkillSettings(JSONNode responseJSONNode)
    {
        bool isNewVersion = checkSettingVersion(ConfigKey.kSkillSettingVersion, responseJSONNode["skill_ver"]);

        if (responseJSONNode["skill_setting"] != null)
        {
            Config.CurrentSetting[ConfigKey.kSkillSetting] = responseJSONNode["skill_setting"];

            Config.saveCurrentSetting();
        }

        if (responseJSONNode["skill_ver"] != null)
        {
            if (isNewVersion || MainGameController.RunningGame.SkillSetting == null)
            {
                if (Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"] != null)
                {
                    MainGameController.RunningGame.SkillSetting = Config.CurrentSetting[ConfigKey.kSkillSetting]["skill_setting"];
                }
            }
        }
    }

    public static JSONNode SuccessProcess(JSONNode responseJSONNode, bool newMessage)
    {
        UpdatePetSettings(responseJSONNode);
        UpdateItemSettings(responseJSONNode);
        UpdatePetGodsSettings(responseJSONNode);
        UpdateGachaSettings(responseJSONNode);
        UpdateGlyphSetting(responseJSONNode);
        UpdateInitSettings(responseJSONNode, newMessage);
        UpdateSkillSettings(responseJSONNode);

        MainGameController.GetUserPackageRecordCallBack(responseJSONNode);

        return responseJSONNode;
    }

    public static WaitForEndOfFrame WOF = new WaitForEndOfFrame();

    internal static JSONNode GetOfflineResponse(string path)
    {
        path = path.Replace("/", "_");
        Utility.Log("json path: " + path.ToLower());
        if (Resources.Load<TextAsset>(path) == null)
            return null;
        string testResponse = Resources.Load<TextAsset>(path).text;
        long unix = GameTime.Instance.ServerUnixForCountDown;

        JSONNode node = JSON.Parse(testResponse);
        node["server_time"] = new JSONData(unix);

        return node;
    }

    public static IEnumerator WaitAPIFinish()
    {
        while ((Instance.isCalling) || (Instance.apiSettingList.Count > 0))
        {
            yield return WOF;
        }
    }
}
