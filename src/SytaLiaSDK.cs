/*
 * Wraps a native Android bridge class for account login, third-party binding, Facebook social
 * calls, product queries, purchase tracking and analytics events, and exposes it to the game as
 * one persistent MonoBehaviour singleton. Most request methods show a loading indicator, store the
 * caller's callback in a single shared field and make a static call on the bridge. The reply comes
 * back later as a string through a matching *CallBack method. Most replies go through
 * CheckStatusCallBack: it splits the comma-separated reply, sends a leading "Error" or "Cancel" to
 * the failure handlers, and otherwise runs a success handler that updates cached account state
 * before CallBack passes the string to the stored callback. Awake must run first, because it
 * creates the bridge handle that every bridge call uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SytaLiaSDK : MonoBehaviour {

    /// <summary>
    /// Set by the first Awake and read through instance. Nothing in this class ever clears it, so
    /// it keeps pointing at that object for the rest of the run.
    /// </summary>
    private static SytaLiaSDK _instance;

    /// <summary>
    /// Single slot shared by almost every request. Each request method overwrites it, so if two
    /// requests are outstanding, both replies reach the later request's callback. CallBack reads it
    /// but does not clear it.
    /// </summary>
    private System.Action<string> callback;
    /// <summary>
    /// Separate slot used only by CheckTokenExists and read by BoolCallBack, so a token check does
    /// not replace a pending string callback.
    /// </summary>
    private System.Action<bool> boolCallback;
    /// <summary>
    /// Handle to the native bridge class, created in Awake. It stays null on an instance that Awake
    /// destroys as a duplicate, and OnApplicationPause checks for that.
    /// </summary>
    AndroidJavaClass jc_R2SDKBridge;

    private string _r2Name;
	public string r2Name{get{return _r2Name;}}

    private string _r2uid;
	public string r2uid{get{return _r2uid;}}

    private long _timestamp;
	public long timestamp{get{return _timestamp;}}

    private string _sign;
	public string sign{get{return _sign;}}

    /// <summary>
    /// Worked out fresh from the three bind flags on each read. For example, after UnbindCallBack
    /// clears the Facebook and Google flags, this is true only if the Game Center flag was already
    /// false.
    /// </summary>
    public bool isGuest{
        get{
            return !isBindGoogle && !isBindFacebook && !isBindGameCenter;
        }
    }

    private bool _isBindGoogle;
	public bool isBindGoogle{get{return _isBindGoogle;}}

    private bool _isBindFacebook;
    public bool isBindFacebook{get{return _isBindFacebook;}}

    private bool _isBindGameCenter;

    public bool isBindGameCenter{ get{ return _isBindGameCenter; } }


    /// <summary>
    /// Filled by GetProductsCallBack and keyed by product id. A repeated id replaces the earlier
    /// entry, and nothing in this class removes entries.
    /// </summary>
    public Dictionary<string,ProductData> ProductDict = new Dictionary<string, ProductData>();
    /// <summary>
    /// Gates ShowGoogleGamesAchievements and GoogleGamesUnlockAchievement. It is set by the Google
    /// login, status, bind and sign-out replies, and by LoginCallBack when the account is bound to
    /// Google.
    /// </summary>
    bool googleGamesLoggedIn = false;
    /// <summary>
    /// Cached result of the last IsFbLoggedIn reply; set true on a successful Facebook login and
    /// false on logout. FacebookLogin and the share and friends calls branch on it.
    /// </summary>
    bool facebookLoggedIn = false;
    bool GameCenterLoggedIn = false;
    bool isFacebookInit = false;

    /// <summary>
    /// Field separator in bridge replies. The first field decides between success, "Cancel" and
    /// "Error"; on failure the second field carries detail, e.g. "Error,timeout".
    /// </summary>
    private const char breakChar = ',';
    private const char dataBreakChar = '~';

    public int getProductsCount = 0;
    public int getProductsMaxCount = 0;

    public bool gameCenterLoggedIn{ get{ return GameCenterLoggedIn; } }

    /// <summary>
    /// Tokens meant for AddAdjustEvent. Within this class only eventToken_OpenGame is sent, from
    /// Awake.
    /// </summary>
    public static string eventToken_OpenGame = "ADJUST_EVENT_TOKEN_OPEN_GAME";
    public static string eventToken_GameLoading = "ADJUST_EVENT_TOKEN_GAME_LOADING"; 
    public static string eventToken_RegisterAccount = "ADJUST_EVENT_TOKEN_REGISTER_ACCOUNT"; 
    public static string eventToken_RegisterCharacter = "ADJUST_EVENT_TOKEN_REGISTER_CHARACTER"; 
    public static string eventToken_Level10 = "ADJUST_EVENT_TOKEN_LEVEL_10"; 
    public static string eventToken_Tutorial  = "ADJUST_EVENT_TOKEN_TUTORIAL";

    //g+
    public static string achievement_80Pets = "ACHIEVEMENT_ID_80_PETS";
    /// <summary>
    /// These ids, like the one above, are meant for UnlockAchievement. It forwards them to
    /// GoogleGamesUnlockAchievement, which drops them unless googleGamesLoggedIn is true.
    /// </summary>
    public static string achievement_20Friends = "ACHIEVEMENT_ID_20_FRIENDS";
    public static string achievement_Clear10thChapter = "ACHIEVEMENT_ID_CLEAR_10TH_CHAPTER";
    public static string achievement_PVP30ndRanking = "ACHIEVEMENT_ID_PVP_30TH_RANKING";
    public static string achievement_10Gods = "ACHIEVEMENT_ID_10_GODS";
    public static string achievement_PayFirst = "ACHIEVEMENT_ID_PAY_FIRST";

	/// <summary>
	/// Holds the first SytaLiaSDK that ran Awake. A later instance does not replace it.
	/// </summary>
	public static SytaLiaSDK instance{
		get{
			return _instance;
		}
	}

	public void Awake(){

		// Only the first instance is stored. Any later one is destroyed before the bridge Init and
		// Facebook init below.
		if(_instance == null) 
		{
			_instance = this;
		}
		else if(_instance != this)
		{
			Destroy(gameObject);
			return;
		}

        // Gives the surviving object a fixed name, whatever name it was spawned with.
        name = "SytaLiaSDK";
        // Init is called before FacebookInit and before the open-game event, so both reach a
        // bridge that has already been initialised.
        jc_R2SDKBridge = new AndroidJavaClass("r2sdkbridge.com.symenia.megami.r2sdkbridge.R2SDKBridge");
        jc_R2SDKBridge.CallStatic("Init");
        // This flag is per instance and starts false, so the stored instance calls
        // FacebookInit once.
        if(!isFacebookInit)
        {
            jc_R2SDKBridge.CallStatic("FacebookInit");
            isFacebookInit = true;
        }
        // The open-game event is sent on the stored instance's Awake, after the bridge has been initialised.
        AddAdjustEvent(eventToken_OpenGame);
        // Keeps the single instance alive across scene loads, so a stored callback survives a
        // scene change while its native reply is still pending.
        DontDestroyOnLoad (gameObject); 
	}
    /// <summary>
    /// Forwards pause and resume to the bridge for session tracking. The null check skips the call
    /// when Awake left the handle unset.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (jc_R2SDKBridge != null)
        {
            if (pauseStatus)
            {
                jc_R2SDKBridge.CallStatic("AdjustOnPause");
            }
            else
            {
                jc_R2SDKBridge.CallStatic("AdjustOnResume");
            }
        }
    }
	/// <summary>
	/// Sets identity from game data instead of from a login reply. The timestamp comes from the
	/// game's server clock and the sign is emptied. The bind flags are decoded from the stored
	/// account type: "1" is Game Center, "2" Facebook, "3" Google, and any other value or no value
	/// leaves all three false. The uid is then pushed to the bridge, so Awake must have run.
	/// </summary>
	public void SetData(string name, string uid){
		_r2Name = name;
		_r2uid = uid;
		_timestamp = GameTime.Instance.ServerUnixForCountDown;
		_sign = string.Empty;
        if (Config.CurrentUserData[ConfigKey.kAccountType] == null)
        {
            _isBindFacebook=_isBindGoogle = _isBindGameCenter = false;
        }
        else
        {
            _isBindFacebook = Config.CurrentUserData[ConfigKey.kAccountType].Value == "2" ? true : false;
            _isBindGoogle = Config.CurrentUserData[ConfigKey.kAccountType].Value == "3" ? true : false;
            _isBindGameCenter = Config.CurrentUserData[ConfigKey.kAccountType].Value == "1" ? true : false;
        }
        jc_R2SDKBridge.CallStatic("SetupUid", _r2uid);
	}

    //處理結果回傳
    public void CallBack(string msg)
    {
        // Most success paths end here. The indicator shown by the request is hidden even when no
        // callback is stored, and the slot stays set for any later reply.
        Utility.hideHalfLoadingIndicator();
        if(callback != null)
        {

            callback(msg);
        }
    }
    public void BoolCallBack(string msg)
    {
        Utility.hideHalfLoadingIndicator();
        if (boolCallback != null)
        {
            // Maps the reply to a bool: only "1" gives true, while null, empty or any other text
            // gives false.
            boolCallback(string.IsNullOrEmpty(msg) ? false : (msg == "1" ? true : false));
        }

    }
    /// <summary>
    /// 處理回傳資料狀態
    /// </summary>
    /// <param name="msg">回傳字串</param>
    /// <param name="defaultCallBack">回傳成功字串</param>
    /// <param name="cancelCallBack">回傳取消字串</param>
    /// <param name="errorCallBack">回傳錯誤字串</param>
    /// <param name="doCancelOrEoor">是否要取消或錯誤時重新登入</param>
    public void CheckStatusCallBack(string msg, System.Action<string> defaultCallBack, System.Action<string> cancelCallBack, System.Action<string> errorCallBack, bool doCancelOrEoor = true)
    {
        // msg must not be null. An empty string splits into one empty field and so takes the
        // success branch.
        string[] splitMsgs = msg.Split(breakChar);
        Utility.hideHalfLoadingIndicator();
		// Only the first field is compared, so "Cancel,GameCenter" is routed as a cancel while the
		// handler still receives the whole string.
		switch (splitMsgs[0])
		{
            case "Error":
                if(doCancelOrEoor)
                {
                    // With doCancelOrEoor true, the login flow is restarted before the failure
                    // handler runs.
                    CancelOrError();
                }
                if (errorCallBack != null)
                {
                    errorCallBack(msg);
                } 
                break;
            case "Cancel":
                if(doCancelOrEoor)
                {
                    CancelOrError();
                }
                if (cancelCallBack != null)
                {

                    cancelCallBack(msg);
                }
                break;
            default:
                if (defaultCallBack != null)
                {
                    defaultCallBack(msg);
                }
                break;

		}
    }
    /// <summary>
    /// 彈出成功提示
    /// </summary>
    /// <param name="msg">回傳字串</param>
    public void ShowSuccessPopup(string msg)
    {
        Utility.ShowAlertMessageBox(Localization.Get("notice"), msg + Localization.Get("actionSuccess"), string.Empty);
    }
    /// <summary>
    /// 彈出取消或錯誤提示
    /// </summary>
    /// <param name="msg">回傳字串</param>
    /// <param name="errorMessage">錯訊內容,預設為null</param>
    public void ShowCancelOrErrorPopup(string msg, string errorMessage = null)
    {
        // When errorMessage is given, only its second comma field becomes a detail line.
        // "Error,timeout" appends "timeout" on a new line, "Error,a,b" appends only "a", and a
        // bare "Error" adds nothing. Without errorMessage the cancel wording is used.
        if (errorMessage != null)
        {

            string[] splitMsgs = errorMessage.Split(breakChar);
            errorMessage = splitMsgs.Length > 1 ? splitMsgs[1] : null;
            Utility.ShowAlertMessageBox(Localization.Get("notice"), msg + Localization.Get("actionFail") + (!string.IsNullOrEmpty(errorMessage) ? "\n" + errorMessage : string.Empty), string.Empty);
        }
        else
        {
            Utility.ShowAlertMessageBox(Localization.Get("notice"), msg + Localization.Get("actioncCancel"), string.Empty);
        }
    }
    public void CancelOrError()
    {
        // Does nothing while LoginManager.instance is null. If both the stored username and
        // password are non-empty the login flow is run again; otherwise the login buttons are
        // shown.
        if(LoginManager.instance !=null)
        {
            SimpleJSON.JSONNode username = Config.CurrentUserData[ConfigKey.kUsername];
            SimpleJSON.JSONNode password = Config.CurrentUserData[ConfigKey.kPassword];
            bool hasAccount = true;
            hasAccount &= username != null && !string.IsNullOrEmpty(username.Value);
            hasAccount &= password != null && !string.IsNullOrEmpty(password.Value);
            if (hasAccount)
            {
                LoginManager.instance.PrepareLoginFlow();
            }
            else
            {
                LoginManager.instance.ShowButtons();
            }
        }

    }
    #region 帳號
    /// <summary>
    /// 檢查綁定帳號
    /// </summary>
    /// <param name="type">綁定帳號平台</param>
    /// <param name="callback">回傳結果</param>
    public void CheckBingAsync(string type, System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
    }

    /// <summary>
    /// 綁定帳號
    /// </summary>
    /// <param name="account">帳號</param>
    /// <param name="type">綁定帳號平台</param>
    /// <param name="callback">回傳結果</param>
    public void BindAsyncWithThirdPartyAccount(string account, string type, System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
    }
    /// <summary>
    /// Success passes the reply on. The cancel and error handlers are empty, so on failure the
    /// caller's callback is not called and only CancelOrError reacts; the same pattern recurs in
    /// later *CallBack methods with empty handlers.
    /// </summary>
    public void BindAsyncWithThirdPartyAccountCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
    /// <summary>
    /// 解綁定
    /// </summary>
    /// <param name="callback">解綁結果</param>
    public void Unbind(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        // A guest has nothing to unbind and gets an empty reply at once. Otherwise the code sent
        // is picked by checking Google, then Facebook, then Game Center, using the same codes as
        // kAccountType. If more than one flag is set, only the first match is sent.
        if (!isGuest)
        {
            string accountBind = string.Empty;
            if (_isBindGoogle)
            {
                accountBind = "3";
            }
            else if (_isBindFacebook)
            {
                accountBind = "2";
            }
            else if (_isBindGameCenter)
            {
                accountBind = "1";
            }
            jc_R2SDKBridge.CallStatic("Unbind", accountBind);
        }
        else
        {
            CallBack(string.Empty);
        }
    }
    public void UnbindCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            // Only the Facebook and Google flags are cleared; the account type stored in Config
            // stays as it was.
            _isBindFacebook = _isBindGoogle = false;
            CallBack(msg);
    
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
    public void CheckThirdPartyUserBindingCallBack(string msg)
    {

        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
    #endregion

	#region R2帳號
    /// <summary>
    /// 登入
    /// </summary>
    /// <param name="callback">登入結果</param>
    public void Login(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("Login");
    }
    /// <summary>
    /// r2 返回登入
    /// </summary>
    /// <param name="callback"></param>
    public void loginWithNewR2Account(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        jc_R2SDKBridge.CallStatic("LoginWithNewTempInGame");
    }
    public void LoginWithToken(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        jc_R2SDKBridge.CallStatic("LoginWithToken");
    }
    public void LoginCallBack(string msg)
    {

        CheckStatusCallBack(msg, (msg1) =>
        {
            // A non-empty success reply needs at least seven comma fields: name, uid, timestamp,
            // sign, then Facebook, Google and Game Center flags, where "1" means bound. With fewer
            // fields the indexing throws.
            if (!string.IsNullOrEmpty(msg))
            {

                string[] splitMsgs = msg.Split(breakChar);
                _r2Name = splitMsgs[0];
                _r2uid = splitMsgs[1];
                // The uid is also saved in PlayerPrefs under "R2uid", so it outlives the session.
                PlayerPrefs.SetString("R2uid", _r2uid);
                // An unparsable timestamp leaves _timestamp at 0, because TryParse writes the
                // default value on failure.
                long.TryParse(splitMsgs[2], out _timestamp);
                _sign = splitMsgs[3];
                
                _isBindFacebook = splitMsgs[4] == "1";
                _isBindGoogle = splitMsgs[5] == "1";
                _isBindGameCenter = splitMsgs[6] == "1";
                // The stored account type follows one flag only, checked Facebook, then Google,
                // then Game Center; flags 1,1,0 store "2". Only the Google branch also sets
                // googleGamesLoggedIn.
                if (_isBindFacebook)
                {
                    Config.CurrentUserData[ConfigKey.kAccountType] = "2";
                }
                else if (_isBindGoogle)
                {
                    Config.CurrentUserData[ConfigKey.kAccountType] = "3";
                    googleGamesLoggedIn = true;
                }
                else if (_isBindGameCenter)
                {
                    Config.CurrentUserData[ConfigKey.kAccountType] = "1";
                }
                else
                {
                    Config.CurrentUserData[ConfigKey.kAccountType] = "0";
                }
                Config.UpdateCurrentUserData();
            }
            // Also reached for an empty success reply, so the caller still hears of success.
            CallBack(msg);
        }, (msg1) =>
        {
            // A Game Center cancel shows no popup. Any other cancel or error shows a login failure
            // popup, after CancelOrError has already run.
            if(!msg1.Equals("Cancel,GameCenter"))
            {
                ShowCancelOrErrorPopup(Localization.Get("login"));
            }
        }, (msg1) =>
        {
            if(!msg1.Equals("Cancel,GameCenter"))
            {
                ShowCancelOrErrorPopup(Localization.Get("login"), msg1);
            }
        }, true);
        // Runs after every reply, whatever its status, to hide the navigation bar after a short
        // delay.
        StartCoroutine(HideNavigationBar());
    }
    public void CheckTokenExists(System.Action<bool> callback)
    {
        boolCallback = callback;
        Utility.showLoadingIndicator(false, 0.5f);
        jc_R2SDKBridge.CallStatic("CheckTokenExists");
    }
    public void CheckTokenExistsCallBack(string msg)
    {
        BoolCallBack(msg);
    }
    public IEnumerator HideNavigationBar()
    {
        // Waits 0.1 s of scaled game time before the bridge call; with Time.timeScale at 0 the
        // wait does not finish.
        yield return new WaitForSeconds(0.1f);
        jc_R2SDKBridge.CallStatic("HideNavigationBar");
    }
    /// <summary>
    /// 登出
    /// </summary>
    /// <param name="callback">登出結果</param>
    public void Logout(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("Logout");
    }

    public void LogoutCallBack(string msg)
    {
		// Identity is cleared locally whatever the reply says. Like UnbindCallBack, it leaves the
		// Game Center flag and Config untouched.
		_r2Name = _r2uid = _sign = string.Empty;
		_timestamp = 0;
		_isBindFacebook = _isBindGoogle = false;
        CallBack(msg);
    }
    #endregion

    #region google games
    public void CheckGoogleBinding(System.Action<string> callback)
    {

		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("CheckGoogleBinding");
	}

	/// <summary>
	/// Googles the games login no plus.
	/// </summary>
	/// <param name="callback">r2name or "No,googleID"</param>
	public void GoogleGamesLoginNoPlus(System.Action<string> callback){
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        // If NotLoginGoogleGame holds "true", written when the user cancelled this login earlier,
        // the native call is skipped and the caller gets an empty string at once. Only "true" and
        // "false" are written to that key in this class, and bool.Parse accepts both.
        if(PlayerPrefs.HasKey("NotLoginGoogleGame") && bool.Parse(PlayerPrefs.GetString("NotLoginGoogleGame", "false")))
        {
            callback(string.Empty);
        }
        else
        {
            jc_R2SDKBridge.CallStatic("DoGoogleGamesLoginNoPlus");
        }
	}

    public void GoogleGamesLoginNoPlusCallBack (string msg){
        // Passes false, so no re-login flow runs. Every outcome reaches the caller through
        // CallBack: a cancel sets the skip flag checked by GoogleGamesLoginNoPlus, and a success
        // clears it.
        CheckStatusCallBack(msg, (msg1) =>
        {
            googleGamesLoggedIn = true;
            PlayerPrefs.SetString("NotLoginGoogleGame",  "false");
            PlayerPrefs.Save();
            CallBack(msg);
        }, (msg1) =>
        {
            PlayerPrefs.SetString("NotLoginGoogleGame", "true");
            PlayerPrefs.Save();
            CallBack(msg);
        }, (msg1) =>
        {
            CallBack(msg);
        }, false);
	}

	/// <summary>
	/// Ises the player logged in with google games.
	/// </summary>
	/// <param name="callback">(1/0)Yes/No</param>
	public void IsPlayerLoggedInWithGoogleGames(System.Action<string> callback){
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("IsPlayerLoggedInWithGoogleGames");
	}

    public void IsPlayerLoggedInWithGoogleGamesCallBack(string msg)
    {
        // Only the exact reply "1" counts as logged in.
        googleGamesLoggedIn = msg == "1";
        CallBack(msg);
	}
        
	/// <summary>
	/// Googles the games sign out.
	/// </summary>
	public void GoogleGamesSignOut(System.Action<string> callback){
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("DoGoogleGamesSignOut");
	}

    public void GoogleGamesSignOutCallBack(string msg)
    {
        googleGamesLoggedIn = false;
        CallBack(msg);
	}
    public void BindGoogleGamesCallBack(string msg)
    {

        CheckStatusCallBack(msg, (msg1) =>
        {
            // Success turns the account into a Google one: the Facebook flag is cleared and
            // account type "3" is saved. The Game Center flag is not changed. On failure a popup
            // appears and the caller is not called.
            _isBindGoogle = true;
            _isBindFacebook = false;
            googleGamesLoggedIn = true;
            Config.CurrentUserData[ConfigKey.kAccountType] = "3";
            Config.UpdateCurrentUserData();
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("binding"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("binding"), msg1);
        }, true);
    }

    public void ShowGoogleGamesAchievements(){
		// Does nothing until a Google login, bind or status reply has set googleGamesLoggedIn.
		if(googleGamesLoggedIn){
            jc_R2SDKBridge.CallStatic("ShowGoogleGamesAchievements");
		}
	}

	public void GoogleGamesUnlockAchievement(string id){
		if(googleGamesLoggedIn){
            jc_R2SDKBridge.CallStatic("GoogleGamesUnlockAchievement", id);
		}
	}

    public void SwitchByGoogleGames(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        jc_R2SDKBridge.CallStatic("SwitchByGoogleGames");
    }

    public void loginWithGoogleGamesUid(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        jc_R2SDKBridge.CallStatic("loginWithGoogleGamesUid");
    }
    public void BindGoogleGames(bool isCreateAccount, System.Action<string> callback){

		Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finallcallback = callback;
        // With isCreateAccount, a new account is requested first and the slot holds a chaining
        // lambda. The bind starts only when that request's reply reaches CallBack, whatever text
        // it carries, and the caller's callback is put back in the slot just before.
        if (isCreateAccount)
        {

            loginWithNewR2Account((msg) =>
            {
                this.callback = finallcallback;
                jc_R2SDKBridge.CallStatic("BindGoogleGames");
            });
        }
        else
        {

            this.callback = callback;
            jc_R2SDKBridge.CallStatic("BindGoogleGames");
        }

    }
	#endregion

    #region facebook
    /// <summary>
    /// 登入
    /// </summary>
    /// <param name="callback">登入結果</param>
    public void FacebookLogin(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallBack = callback;
        // A two-step chain through the shared slot. The native status check replies to
        // IsFbLoggedInCallBack, which updates facebookLoggedIn and calls this lambda. The lambda
        // puts the caller's callback back, then either reports an empty success at once or starts
        // the native login, whose reply arrives in FacebookLoginCallBack.
        IsFbLoggedIn((msg) =>
        {
            this.callback = finalCallBack;
            if (facebookLoggedIn)
            {
                CallBack(string.Empty);
            }
            else
            {
                jc_R2SDKBridge.CallStatic("FacebookLogin");
            }
        });
    }
    public void FacebookLoginCallBack(string msg)
    {
        // Cancel and error show a popup but do not call the stored callback. Callers chained on
        // FacebookLogin, such as the share and friends calls, therefore stop there.
        CheckStatusCallBack(msg, (msg1) =>
        {
            facebookLoggedIn = true;
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookLoginFail"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookLoginFail"), msg1);
        }, true);
    }
    /// <summary>
    /// 登出
    /// </summary>
    /// <param name="callback">登出結果</param>
    public void FacebookLogout(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("FacebookLogout");
    }
    public void FacebookLogoutCallBack(string msg)
    {
        facebookLoggedIn = false;
        CallBack(msg);
    }
    /// <summary>
    /// 檢查Facebook是否登入
    /// </summary>
    /// <param name="callback">true or false</param>
    public void IsFbLoggedIn(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("IsFbLoggedIn");
    }

    public void IsFbLoggedInCallBack(string msg)
    {
        facebookLoggedIn = msg == "1";
        CallBack(msg);
    }

    public void BindUidFaceBookLogin(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("LoginWithFacebookUid");
    }
    /// <summary>
    /// 綁定
    /// </summary>
    /// <param name="callback">綁定結果</param>
    public void BindFacebook(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        jc_R2SDKBridge.CallStatic("BindFacebook");
    }
    public void BindFacebookCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            _isBindGoogle = false;
            _isBindGameCenter = false;
            _isBindFacebook = true;
            // Facebook becomes the only bind flag, and account type "2" is saved before the caller
            // hears of success and before the success popup.
            Config.CurrentUserData[ConfigKey.kAccountType] = "2";
            Config.UpdateCurrentUserData();
            CallBack(msg);
            ShowSuccessPopup(Localization.Get("binding"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("binding"));
            // Logs out of Facebook after a failed bind. Passing null empties the callback slot, so
            // the caller's callback is reached by neither this reply nor the logout reply.
            FacebookLogout(null);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("binding"), msg1);
            FacebookLogout(null);
        }, true);
    }
    public void SwitchByFacebook(System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        jc_R2SDKBridge.CallStatic("SwitchByFacebook");
    }

    public void FacebookShareLinkContent(System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallback = callback;
        System.Action shareAction = () =>
        {
            jc_R2SDKBridge.CallStatic("FacebookShareLinkContent", ServerSettingManager.Instance.fbShareContentLink);
        };
        // A cached login skips the login chain. Otherwise FacebookLogin runs first, and the share
        // starts only if its reply reaches CallBack. The link is read from server settings when
        // the share runs, not when it is requested.
        if(facebookLoggedIn)
        {
            this.callback = finalCallback;
            shareAction();
        }
        else
        {

            FacebookLogin((msg) =>
            {
                this.callback = finalCallback;
                shareAction();
            });
        }
    }
    public void FacebookShareLinkContentCallBack(string msg)
{
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookShare"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookShare"), msg1);
        }, true);
    }

    public void FacebookInvite(string url, string imgUrl, System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallback = callback;
        System.Action shareAction = () => {};
        if (facebookLoggedIn)
        {
            this.callback = finalCallback;
            shareAction();
        }
        else
        {

            FacebookLogin((msg) =>
            {
                this.callback = finalCallback;
                shareAction();
            });
        }
    }
    public void FacebookInviteCallBack(string msg)
    {

        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
	/// <summary>
	/// 回取得所有遊戲朋友
	/// </summary>
	/// <param name="callback">callback.</param>
	public void FacebookGetAllGameFriends(System.Action<string> callback)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		System.Action<string> finalCallback = callback;
        System.Action shareAction = () =>
        {
            jc_R2SDKBridge.CallStatic("FacebookGetAllGameFriends");
        };
        // Unlike the invitable-friends call, this always goes through FacebookLogin, which checks
        // the native login state first, so there is an extra round trip even when already logged
        // in.
        FacebookLogin((msg) =>
        {
            this.callback = finalCallback;
            shareAction();
        });
    }
	public void FacebookGetAllGameFriendsCallBack(string msg)
	{
        
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"), msg1);
        }, true);
	}
	/// <summary>
	/// 回取得可邀請遊戲朋友
	/// </summary>
	/// <param name="callback">callback.</param>
	public void FacebookGetInvitableFriends(System.Action<string> callback)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		System.Action<string> finalCallback = callback;
		System.Action shareAction = () =>
        {
            jc_R2SDKBridge.CallStatic("FacebookGetInvitableFriends");
        };
        if (facebookLoggedIn)
        {
            this.callback = finalCallback;
            shareAction();
        }
        else
        {

            FacebookLogin((msg) =>
            {
                this.callback = finalCallback;
                shareAction();
            });
        }
    }
	public void FacebookGetInvitableFriendsCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"));
        }, (msg1) =>
        {
                ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"), msg1);
        }, true);
	}
	/// <summary>
	/// 發送遊戲請求
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="suggestionIDs">IDs</param>
	/// <param name="callback">callback.</param>
    public void FacebookDoGameRequest(string message, string suggestionIDs, System.Action<string> callback)
    {
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
        AndroidJavaObject ajo = new AndroidJavaObject("java.lang.String", new object[] { message });
        jc_R2SDKBridge.CallStatic("FacebookDoGameRequest", message, suggestionIDs);
    }
    public void FacebookDoGameRequestCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"));
        }, (msg1) =>
        {
            ShowCancelOrErrorPopup(Localization.Get("facebookGameRequest"), msg1);
        }, true);
    }
	/// <summary>
	/// 刪除遊戲請求
	/// </summary>
	/// <param name="id">請求編號</param>
	/// <param name="callback">callback.</param>
	public void FacebookDeleteGameRequest(string id, System.Action<string> callback)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
		
	}
	public void FacebookDeleteGameRequestCallBack(string msg)
	{
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
	}

	/// <summary>
	/// 回取得權限Accepted
	/// </summary>
	/// <param name="callback">callback.</param>
	public void FacebookPermissionGranted(string[] permissions, System.Action<string> callback)
	{
		Utility.showLoadingIndicator(false, 0.5f);
		this.callback = callback;
	}
	public void FacebookPermissionGrantedCallBack(string msg)
	{
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
	}

    #endregion

    #region 金流

    public void LogCompletedTutorial()
    {
        jc_R2SDKBridge.CallStatic("LogCompletedTutorial");
    }
    public void LogAchievedLevel(string level)
    {
        jc_R2SDKBridge.CallStatic("LogAchievedLevel", level);
    }

    public void LogPurchase(double price, string productId)
    {

        jc_R2SDKBridge.CallStatic("LogPurchase", price, productId);
    }

    public void GetProducts(List<string> idList, System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        this.callback = callback;
        // The id list is converted to a Java array before the call, so idList must not be null.
        jc_R2SDKBridge.CallStatic("GetIabProducts", Utility.JavaArrayFromCS(idList.ToArray()));
    }
    public void GetProductsCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            // Success reply format: items separated by '_', each one "id-value"; "a-0.99_b-4.99"
            // adds entries a and b. Empty items from leading, trailing or doubled separators are
            // skipped. An item without '-' throws, and text after a second '-' is dropped.
            string[] splitMsgs = msg.Split('_');
            for (int i = 0; i < splitMsgs.Length; i++)
            {
                string p = splitMsgs[i];
                if(!string.IsNullOrEmpty(p))
                {

                    string[] pInfos = p.Split('-');
                    ProductData product = new ProductData(pInfos[0], string.Empty, string.Empty, pInfos[1], string.Empty);
                    ProductDict[product.id] = product;
                }
            }
            CallBack(msg);
        }, (msg1) =>
        {
            // Failures also reach the caller, after CancelOrError has run.
            CallBack(msg);
        }, (msg1) =>
        {
            CallBack(msg);
        }, true);
    }

    public void IabPayExternalTrack(string productId, string serverId, string uid, string monileTrans, string adjustTrackToken, double price)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        // Sends the stored r2uid along with the given uid. No callback is stored, because the
        // reply is routed to R2GamesPay instead.
        jc_R2SDKBridge.CallStatic("DoIabPayExternalTrack", productId, serverId, r2uid,uid, monileTrans, adjustTrackToken, price);
    }
    public void IabPayExternalTrackCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            // Payment results bypass the shared slot. Success hands the raw reply to the purchase
            // handler, a cancel reports "0" as the error, and an error passes the full reply text.
            R2GamesPay.Instance.purchaseCallback(msg);
        }, (msg1) =>
        {
            R2GamesPay.Instance.PurchaseError("0");
            ShowCancelOrErrorPopup(Localization.Get("purchase"));
        }, (msg1) =>
        {

            R2GamesPay.Instance.PurchaseError(msg1);
            ShowCancelOrErrorPopup(Localization.Get("purchase"), msg1);
        }, true);
    }
    #endregion

    #region Games
    
    #region GameCenter
    public void ShowAchievements()
    {
 
        // Achievement calls go to the Google Games versions, so they are ignored while
        // googleGamesLoggedIn is false.
        ShowGoogleGamesAchievements();
    }

   
    public void UnlockAchievement(string id)
    {
        GoogleGamesUnlockAchievement(id);
    }
    public void ReportGameCenterPertComplete(double point, string id)
    {
        return;
    }
    public void LoadAchievementsWithGameCeter(string id, System.Action<string> callback)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallback = callback;
    }
    public void LoadAchievementsWithGameCeterCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
    public void ShowLeaderboardWithGameCenter(string leadboardIdentifer)
    {
        return;
    }
    public void reportScoreValueWithGameCenter(string value, string leadboardIdentifer)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallback = callback;
    }
    public void LoadLeaderboardWithGameCenter(string leadboardIdentifer)
    {
        Utility.showLoadingIndicator(false, 0.5f);
        System.Action<string> finalCallback = callback;
    }
    public void LoadLeaderboardWithGameCenterCallBack(string msg)
    {
        CheckStatusCallBack(msg, (msg1) =>
        {
            CallBack(msg);
        }, (msg1) =>
        {

        }, (msg1) =>
        {

        }, true);
    }
    #endregion

    #region AdjustEvent
	public void AddAdjustEvent(string eventToken){
        // Needs the bridge handle, so it works only after Awake; Awake itself calls it with the
        // open-game token.
        jc_R2SDKBridge.CallStatic("AddAdjustEvent", eventToken);
	}
    #endregion 

    #region helpshift
    public void LoginHelpShift(string r2Uid, string name, string email)
    {
        jc_R2SDKBridge.CallStatic("HelpshiftLogin", r2Uid,name);
    }
	public void ShowFAQs(string playerName, string level, string serverID)
    {
        // Appends the stored r2uid, so the value sent reflects the last login, SetData or logout.
        jc_R2SDKBridge.CallStatic("HelpshiftShow", playerName, level, serverID, r2uid);
    }
    #endregion

    #region share
    public void Share(string serverId, string uid, string name)
    {
        jc_R2SDKBridge.CallStatic("Share", serverId, uid, name, string.Empty);
    }
    public void ShareErrorCallBack(string msg)
    {

        // Always shows the failure popup with msg as the error text, so the popup shows the second
        // comma field of msg; no status routing or re-login happens here.
        ShowCancelOrErrorPopup(Localization.Get("invite"), msg);
    }
    public void ReportInvitation(string serverId, string uid, string name)
    {
        jc_R2SDKBridge.CallStatic("ReportInvitation", serverId, uid, name);
    }

    #endregion
    #endregion
}
