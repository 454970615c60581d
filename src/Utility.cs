/*
 * Static helpers for a Unity client: Unix-time and countdown formatting against the game's server
 * time, platform and screen checks, NGUI alert and popup builders, lazily created loading,
 * touch-block and connecting indicators, render-order and shader resets over GameObject
 * hierarchies, hashing, and checks on game state such as the guild boss window, item use and store
 * refresh. Most alert builders first call CloseLastAlert, then create a UIAlert, wire buttons that
 * play a sound, run the caller's callback and close, set the panel's sorting order to Alert_Root,
 * and store the alert in lastAlert. That shared lastAlert field is how a later dialog closes or
 * rewires the previous one. The loading indicator is created and cached by GetLoading, and the
 * hide methods act only after that cache exists.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using LitJson;
using System.Linq;
using SimpleJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


/// <summary>
/// All members are static, but deriving from MonoBehaviour lets GetSocketConnectingIndicator call
/// the inherited DontDestroyOnLoad without qualifying it.
/// </summary>
public class Utility : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Timer yields this one shared instance every frame, so looping coroutines do not create a new
	/// yield object per iteration.
	/// </summary>
	public static readonly WaitForEndOfFrame eof = new WaitForEndOfFrame();
		
	public static string newLine = System.Environment.NewLine;

	/// <summary>
	/// These localized strings are fetched once, when Utility's static fields are initialized on
	/// first use of the class, so a later change of language does not update them.
	/// </summary>
	private static string _stringDay = Localization.Get("day");
	private static string _stringHrs = Localization.Get("hour");
	private static string _stringMin = Localization.Get("minute");
	private static string _stringEnd = Localization.Get("ended");

	/// <summary>
	/// Each prefab/object pair is a lazy cache: the prefab is loaded from Resources on the first
	/// request, and the object is instantiated once and then reused until Unity's overloaded null
	/// test reports it destroyed, for example after a scene change.
	/// </summary>
	private static GameObject _touchBlockPrefab;
	private static GameObject _touchBlockObject;

	private static GameObject _loadingIndicatorPrefab;
	private static GameObject _loadingIndicatorObject;

	private static GameObject _socketConnectingIndicatorPrefab;
	private static GameObject _socketConnectingIndicatorObject;

	/// <summary>
	/// Holds the FullScreenLoading component of _loadingIndicatorObject; it is filled only by
	/// GetLoading, and the hide methods read it directly.
	/// </summary>
	private static FullScreenLoading _loadingIndicator = null;

	#region property fields
	private static bool _IS_CLICKED = false;
	/// <summary>
	/// The setter mirrors the flag onto the NavBar blocker: true enables it and false disables it.
	/// The flag is still stored when no NavBar instance exists.
	/// </summary>
	public static bool IS_CLICKED { 
		get {
			return _IS_CLICKED;
		}
		set{
			_IS_CLICKED = value;
			if(NavBar.Instance != null)
			{
				if(_IS_CLICKED)
				{
					NavBar.Instance.EnableBlocker();
				}
				else
				{
					NavBar.Instance.DisableBlocker();
				}
			}
		}
	}
	#endregion
	

	/// <summary>
	/// date1970 and Epoch hold the same UTC Unix epoch. date1970 is used to turn Unix seconds into
	/// DateTime, and the private readonly Epoch is used for the reverse conversion in
	/// ConvertToTimestamp.
	/// </summary>
	public static DateTime date1970 = new DateTime(1970, 1, 1, 0, 0, 0, 
	                                           System.DateTimeKind.Utc);
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
	#region extern liabrary support
	/// <summary>
	/// Builds a Java String[] through java.lang.reflect.Array: newInstance allocates the array with
	/// the C# length, then Array.set stores a new Java String for each element in order. A null
	/// values array throws in the LINQ Count call before anything is created.
	/// </summary>
	public static AndroidJavaObject JavaArrayFromCS(string[] values) {
		
		AndroidJavaClass arrayClass = new AndroidJavaClass("java.lang.reflect.Array");
		AndroidJavaObject arrayObject = arrayClass.CallStatic<AndroidJavaObject>("newInstance", new object[]{ new AndroidJavaClass("java.lang.String"), values.Count()});
		for (int i = 0; i < values.Count(); ++i) {
			arrayClass.CallStatic("set", arrayObject, i, new AndroidJavaObject("java.lang.String", values[i]));
		}
		return arrayObject;
	}
	#endregion

	public static void Log (object msg)
	{
	}

	public static void Trace (object msg)
	{
	}

	public static void WriteLogFile(string filename, string logMessage)
	{

	}
	
	public static UIAlert lastAlert = null;

	#region Frequent UI
	public static void ShwoErrorHUD(string msg){
	}

	/// <summary>
	/// Shows the redirect popup only when RedirectSetting has data for this asset. When it has
	/// none, nothing appears and closeCallback is never invoked, so callers that wait on it must
	/// handle that case themselves.
	/// </summary>
	public static void ShowAssetRedirect(RewardType assetType, string assetId, System.Action closeCallback = null)
	{
		RedirectData redirectData = RedirectSetting.Instance.getRedirectDataBy(assetType, assetId);
      		
		if(redirectData != null)
		{
			GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/RedirectSys/ItemRedirectPopup") as GameObject, false);
			RedirectPopup redirectPopup = popup_page.GetComponent<RedirectPopup>();
			if(redirectPopup!=null)
			{
				var comeFromPage = string.Empty;
				var hashtable = new Hashtable();  
				hashtable.Add("page_id", RestorePageId.None);    
				
				redirectPopup.setupPopup(redirectData, hashtable);
				
				// The caller's callback is wrapped rather than assigned, so a null closeCallback
				// is tolerated when the popup closes.
				redirectPopup.onCloseDelegate = () => { 
					if(closeCallback!=null)
						closeCallback();	
				};
				
				
			}
		}
	}

	public static bool IsAppleDevice(){
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}
	
	/// <summary>
	/// The Windows editor also counts as Android here, so play mode in that editor takes the
	/// Android branches.
	/// </summary>
	public static bool IsAndroidDevice(){
		return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor;
	}
	
	/// <summary>
	/// Screen.width is the current pixel width, so the result depends on orientation as well as on
	/// the device. For example, 768 or more pixels wide on an Apple device returns true.
	/// </summary>
	public static bool IsDeviceIpad()
	{
		if (IsAppleDevice() && Screen.width >= 768)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns true only when the current resolution height on an Apple device is exactly one of
	/// the three listed values; any other height, or any other platform, returns false.
	/// </summary>
	public static bool IsDeviceIphone5()
	{
		if(IsAppleDevice())
		{
			if (Screen.currentResolution.height == 1136 || 
			    Screen.currentResolution.height == 1334 || 
			    Screen.currentResolution.height == 2208)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Compares the width-to-height ratio with 0.56875. For example, 1080x1920 gives 0.5625 and
	/// returns false, while 1536x2048 gives 0.75 and returns true. A landscape screen such as
	/// 1920x1080 gives about 1.78 and also returns true.
	/// </summary>
	public static bool isIpadOrTablet()
	{
		if ((float) Screen.width / (float) Screen.height > 0.56875f) 
			return true;

		return false;
	}

	/// <summary>
	/// The difference is in seconds. A positive gap goes through GetLansaviaTimerFormat, so 3725
	/// becomes "01:02:05"; a zero or negative gap returns an empty string.
	/// </summary>
	public static string TimeString(long time1, long time2, bool showMinuteSecondOnly = false)
	{
		long difference = time1 - time2;
		if (difference > 0)
		{
			return GetLansaviaTimerFormat(difference);

		}

		return string.Empty;
	}


    /// <summary>
    /// Integer division truncates, so 172799 seconds (one second short of two days) gives 1.
    /// </summary>
    public static int SecondsToDay(int seconds)
    {
        int oneDay = 60 * 60  * 24;
        return seconds / oneDay;
    }

	/// <summary>
	/// Applies no timezone shift, so the result keeps the UTC Kind of date1970.
	/// </summary>
	public static DateTime UnixTimeToDateTimeUTC( long unix )
	{
		return UnixtimeToDateTime( unix, false );
	}

	/// <summary>
	/// Adds the Unix seconds to the UTC epoch. When addTimezone is true, it shifts the result by
	/// GameTime's serverTimezone hours and relabels it as Local without changing its ticks. For
	/// example, unix 0 with a timezone of 8 gives 1970-01-01 08:00 with Kind Local.
	/// </summary>
	public static DateTime UnixtimeToDateTime (long unix, bool addTimezone = true)
	{
		DateTime dt = date1970.AddSeconds(unix);
		if (addTimezone)
		{
			return DateTime.SpecifyKind(dt.AddHours((double)GameTime.Instance.serverTimezone), DateTimeKind.Local);
		}

		return dt;
	}
	

	/// <summary>
	/// Formats the server-shifted time with the current culture; the default pattern gives
	/// day/month/year.
	/// </summary>
	public static string UnixtimeToDateString(long unix, string format = "dd/MM/yyyy"){
		DateTime dt = UnixtimeToDateTime(unix, true);
		return dt.ToString(format);
	}
	
	/// <summary>
	/// DateTime subtraction ignores Kind, so the value's ticks are measured from the epoch as they
	/// stand. The cast to long truncates fractional seconds, so 00:01:30.9 after the epoch gives
	/// 90.
	/// </summary>
	public static long ConvertToTimestamp(DateTime value)
	{
		return (long)(value - Epoch).TotalSeconds;
	}

	/// <summary>
	/// The date is first converted to UTC by its Kind (Local and Unspecified use the device's zone,
	/// Utc is left as is) and then subtracted from GameTime's ServerTime. A date in the past gives
	/// a positive span.
	/// </summary>
	public static TimeSpan GetTimePassed(System.DateTime date)
	{ 
		System.DateTime currentTime = GameTime.Instance.ServerTime;
		return currentTime - System.TimeZoneInfo.ConvertTimeToUtc(date);
	}

	/// <summary>
	/// This is the mirror of GetTimePassed: a future date gives a positive span, and a past date
	/// gives a negative one.
	/// </summary>
	public static TimeSpan GetTimeRemain(System.DateTime date)
	{ 
		System.DateTime currentTime = GameTime.Instance.ServerTime;
		return System.TimeZoneInfo.ConvertTimeToUtc(date) - currentTime;
	}

	/// <summary>
	/// HourLeftString, TimeLeftString and TimeLeftStringShort all produce the same format as
	/// GetLansaviaTimerFormat.
	/// </summary>
	public static string HourLeftString(long sec){
		return GetLansaviaTimerFormat(sec);

	}

	public static string TimeLeftString(long sec){

		return GetLansaviaTimerFormat(sec);

	}

	public static string TimeLeftStringShort(long sec){

		return GetLansaviaTimerFormat(sec);
	}

	public static string TimeSlotString(DateTime date){
		string format = Localization.Get("MddHHFormat");
		return date.ToString(format);
	}

	/// <summary>
	/// Convert.ToInt64 rounds the remaining seconds to the nearest value with ties to even, rather
	/// than truncating. So 58.5 seconds becomes 58 and 59.5 becomes 60 before formatting.
	/// </summary>
	public static string TimeLeftStringByDateTime(DateTime time){
		long difference = System.Convert.ToInt64(Utility.GetTimeRemain(time).TotalSeconds);

		return TimeLeftString(difference);
	}

	/// <summary>
	/// Does the same computation as TimeLeftStringByDateTime. A Utc-kind input passes through
	/// ConvertTimeToUtc in GetTimeRemain unchanged.
	/// </summary>
	public static string UTCTimeLeftStringByDateTime(DateTime time){
		long difference = System.Convert.ToInt64(Utility.GetTimeRemain(time).TotalSeconds);
		
		return TimeLeftString(difference);
	}


	#endregion

	/// <summary>
	/// The window is half-open on server time of day: open when start &lt;= now &lt; end. Both
	/// settings are parsed with TimeSpan.Parse, which throws on a malformed string. When either
	/// setting is null or empty, the result is false. A start later than the end makes the test
	/// false at every time.
	/// </summary>
	public static bool IsGuildBossBattleOpen()
	{
		bool isOpen = false;
		if(!string.IsNullOrEmpty(ServerSettingManager.Instance.guild_boss_start_hour) && !string.IsNullOrEmpty(ServerSettingManager.Instance.guild_boss_end_hour))
		{
			var time = GameTime.Instance.ServerTime.TimeOfDay;
			TimeSpan startTime = TimeSpan.Parse(ServerSettingManager.Instance.guild_boss_start_hour);
			TimeSpan endTime = TimeSpan.Parse(ServerSettingManager.Instance.guild_boss_end_hour);
			isOpen = time.CompareTo(startTime) >= 0 && time.CompareTo(endTime) < 0;
		}
		return isOpen;
	}

    /// <summary>
    /// Requires guild data that lists the current user as a member. The user must also have at
    /// least one boss battle left, and IsGuildBossBattleOpen must report the window open.
    /// </summary>
    public static bool IsGuildBossAvailiable()
    {
        if (MainGameController.RunningGame.playerGuildData != null && MainGameController.RunningGame.playerGuildData.MemberList.ContainsKey(MainGameController.RunningGame.playerInfo.UserID))
        {
			int count = MainGameController.RunningGame.playerGuildData.MemberList[MainGameController.RunningGame.playerInfo.UserID].DataGuildMember.BossBattleLeft;
			return count > 0 && IsGuildBossBattleOpen();
        }
        else
            return false;
    }

	/// <summary>
	/// Every "0x" and "#" is removed wherever it appears, then pairs of hex digits are read as R, G
	/// and B. An alpha pair is read only when exactly 8 digits remain; otherwise alpha stays 255.
	/// For example, "#FF8000" gives Color32(255,128,0,255), which converts to Color with 0-1
	/// floats. Fewer than 6 digits makes Substring throw.
	/// </summary>
	public static Color hexToColor(string hex) {
        hex = hex.Replace ("0x", String.Empty);
        hex = hex.Replace ("#", String.Empty);
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
        // A 7-digit string skips this branch, so its last digit is ignored and alpha stays opaque.
        if (hex.Length == 8) {
			a = byte.Parse(hex.Substring(6,2), System.Globalization.NumberStyles.HexNumber);
		}
		return new Color32 (r, g, b, a);
	}
	
	
#region CONFIRM DIALOG BOX
	/// <summary>
	/// Instantiates a fresh popup on every call and does not close or track previous ones.
	/// Assigning transform.parent keeps the world position, so the local position (z = -100) and
	/// scale are set afterwards.
	/// </summary>
	public static void ShowPasswordInput(Transform parent, System.Action<string> onComfirm, System.Action onClose = null, int inputLength = 4, string message = "", UIInput.KeyboardType keyboardType = UIInput.KeyboardType.Default, UIInput.InputType inputType = UIInput.InputType.Standard)
	{
		GameObject passwordInputObj = GameObject.Instantiate((Resources.Load("Prefabs/Other/PasswordInputPopUp")) as GameObject) as GameObject;
		passwordInputObj.transform.parent = parent;
		passwordInputObj.transform.localPosition = new Vector3(0, 0, -100);
		passwordInputObj.transform.localScale = Vector3.one;
		passwordInputObj.GetComponent<PasswordInputPopup> ().Setup (onComfirm, onClose, inputLength, message, keyboardType, inputType);
	}

		/// <summary>
		/// The popup is closed only if it is still active in the hierarchy. lastAlert itself is not
		/// cleared; after destruction, Unity's overloaded null check makes the first condition
		/// false.
		/// </summary>
		public static void CloseLastAlert()
	{
		if (lastAlert != null && lastAlert.gameObject.activeInHierarchy)
		{
			lastAlert.Close(true,false);
		}
	}

	public static void ShowDoubleConfirmPopup(GameObject doubleConfirmPopup, string title, string message, string tips, System.Action callback)
	{
		GameObject p = CommonMethod.ShowPopUpPage(doubleConfirmPopup, false);
		p.GetComponent<DoubleConfirmPopup>().Setup(title, message, tips, callback);
	}
	
	/// <summary>
	/// The alert has no buttons, so it stays open until the caller closes the returned alert or a
	/// later Show call goes through CloseLastAlert.
	/// </summary>
	public static UIAlert ShowAlertNoButton(string title, string message = ""){
		CloseLastAlert();

		UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL,550, 400);
		alert.Show();
		ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;
		return alert;
	}

	/// <summary>
	/// The implicit bool of a UnityEngine.Object is false for both null and destroyed objects, so
	/// closing an alert that is already gone does nothing.
	/// </summary>
	public static void CloseAlert(UIAlert alert, bool destroyOnClose = true,bool manulClose = true)
	{
		if(alert)
			alert.Close (destroyOnClose,manulClose);
	}

	/// <summary>
	/// Even the empty-message path closes the previous alert first. That path then runs the
	/// callback at once and returns null, so callers must not assume an alert object comes back.
	/// </summary>
	public static UIAlert ShowAlertMessageBox(string title, string message = "", string button = "", System.Action callback = null, NGUIText.Alignment aligrment = NGUIText.Alignment.Center, int AutoConfirmTime = 0){

		CloseLastAlert();
		if (string.IsNullOrEmpty(message))
		{
			if (callback != null)
			{
				callback();
			}
			return null;
		}
		
		// An active page touch blocker is switched off before the alert is built so that the
		// alert's button can receive input.
		if (PagesManager.Instance._touchBlocker != null && PagesManager.Instance._touchBlocker.activeInHierarchy)
		{
			PagesManager.Instance._touchBlocker.SetActive(false);
		}

		UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
		
		// Auto-confirm is added only for positive values; zero, the default, or a negative value
		// leaves the alert waiting for a tap.
		if (AutoConfirmTime > 0)
		{
			alert.AddAutoConfirm(AutoConfirmTime);
		}

		UIButton comfirmButton = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);

		// A custom caption replaces the text of the first child of the confirm button that has a
		// UILabel; deeper descendants are not searched.
		if(!string.IsNullOrEmpty(button))
		{
			for(int i = 0; i < comfirmButton.transform.childCount; i++)
			{
				var child = comfirmButton.transform.GetChild(i);
				var childLabel = child.GetComponent<UILabel>();
				if(childLabel != null)
				{
					childLabel.text = button;
					break;
				}
			}
		}

		// Set replaces any delegates already on the template's onClick instead of adding to them.
		// On a tap, the sound plays, then the callback runs, then the alert closes with
		// destroy=true.
		EventDelegate.Set(comfirmButton.onClick, () => {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			
			if( callback != null)
				callback();
			
			alert.Close(true,false);
			});
		
		UIRect.AnchorPoint anchor = alert.border.bottomAnchor;
		alert.buttonConfirm = comfirmButton;
		alert.messageLabel.alignment = aligrment;
		alert.Show();

		// While SceneLoading is showing, the alert is sorted 500 above Alert_Root so that it draws
		// over the loading screen; otherwise it uses Alert_Root.
		int order = SceneLoading.isShowLoading ? GameConst.RenderOrder.Alert_Root + 500 : GameConst.RenderOrder.Alert_Root;

		ResetRenderOrder(alert.panel.gameObject, order, false);
		lastAlert = alert;
		return alert;
	}

	/// <summary>
	/// This variant is the scrolling version of ShowAlertMessageBox, with a 700-high scroll view.
	/// Unlike that method, it does not hide the page touch blocker and has no auto-confirm.
	/// </summary>
	public static UIAlert ShowScrollAlertMessageBox(string title, string message = "", string button = "", System.Action callback = null, NGUIText.Alignment aligrment = NGUIText.Alignment.Center, bool forColorCode = false){
		
		CloseLastAlert();
		if (string.IsNullOrEmpty(message))
		{
			if (callback != null)
			{
				callback();
			}
			return null;
		}

		UIAlert alert = UIAlert.CreateWithScrollView(title, message, UIAlert.Layout.HORIZONTAL, 550, 700);
		
		UIButton comfirmButton = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
		
		if(!string.IsNullOrEmpty(button))
		{
			for(int i = 0; i < comfirmButton.transform.childCount; i++)
			{
				var child = comfirmButton.transform.GetChild(i);
				var childLabel = child.GetComponent<UILabel>();
				if(childLabel != null)
				{
					childLabel.text = button;
					break;
				}
			}
		}
		
		EventDelegate.Set(comfirmButton.onClick, () => {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			
			if( callback != null)
				callback();
				
			alert.Close(true,false);
		});
		
		UIRect.AnchorPoint anchor = alert.border.bottomAnchor;
		alert.buttonConfirm = comfirmButton;
		alert.messageLabel.alignment = aligrment;

		// A white tint leaves the message's own inline colors as written rather than mixing them
		// with the template's label color.
		if(forColorCode)
		{
			alert.messageLabel.color = Color.white;
		}
		alert.Show();
		int order = SceneLoading.isShowLoading ? GameConst.RenderOrder.Alert_Root + 500 : GameConst.RenderOrder.Alert_Root;

		ResetRenderOrder(alert.panel.gameObject, order, false);
		lastAlert = alert;
		return alert;
	}
	
	/// <summary>
	/// An empty message is still shown here, unlike ShowAlertMessageBox. The cancel button is added
	/// before the confirm button, and each button runs its callback before closing the alert.
	/// </summary>
	public static UIAlert ShowAlertWithCancel(string title, string message = "", System.Action onConfirm = null, System.Action onCancel = null){

		CloseLastAlert();
		
		UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400);
		
		alert.buttonCancel = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
		// Add appends to the template's onClick rather than replacing it, unlike the Set call used
		// in ShowAlertMessageBox.
		alert.buttonCancel.onClick.Add(new EventDelegate(() => {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_back);
			
			if( onCancel != null)
				onCancel();
			
			alert.Close(true, false);
		}));
		
		alert.buttonConfirm = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
		alert.buttonConfirm.onClick.Add(new EventDelegate(() => {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			
			if( onConfirm != null)
				onConfirm();
			
			alert.Close(true,false);
		}));
		
		alert.Show();
		ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;
		return alert;
	}
	
	/// <summary>
	/// This runs only when started as a coroutine on some MonoBehaviour. WaitForSeconds uses scaled
	/// time, so a zero timeScale holds the alert back indefinitely.
	/// </summary>
	public static IEnumerator ShowAlertMessageBoxAfterDelay(string title, string message = "", System.Action callback = null, float delay = 0.2f)
	{
		yield return new WaitForSeconds(delay);
		ShowAlertMessageBox(title, message, string.Empty, callback);
	}
	
	/// <summary>
	/// Only creates the mask, and only when none exists; if one is already alive, the call does
	/// nothing and the new delay is ignored. Any later hiding is left to the TouchBlockMask
	/// component.
	/// </summary>
	public static void ShowTouchBlockAndDismissAfterDelay(float delay = 0.2f){
		
		if (_touchBlockPrefab == null) _touchBlockPrefab = (Resources.Load("Prefabs/Common/TouchBlockMask") as GameObject);
		if (_touchBlockObject == null)
		{
			_touchBlockObject = GameObject.Instantiate(_touchBlockPrefab);
			TouchBlockMask mask = _touchBlockObject.GetComponent<TouchBlockMask>();
			mask.ShowIconDelay = delay;
			
			// The object is parented under a GameObject found by the name "Camera"; if none
			// exists, the mask stays at the scene root with its prefab transform.
			GameObject camera = GameObject.Find("Camera");
			if(camera){
				_touchBlockObject.transform.parent = camera.transform;
				_touchBlockObject.transform.localPosition = Vector3.zero;
				_touchBlockObject.transform.localScale = Vector3.one;
			}
		}
	}

	
	/// <summary>
	/// Creates the loading panel once, renames it to FullScreenLoading.ObjectName, places it under
	/// the "Camera" object and leaves it inactive. The show methods on the returned component are
	/// what make it visible.
	/// </summary>
	public static FullScreenLoading GetLoading(){
		if (_loadingIndicatorPrefab == null) _loadingIndicatorPrefab = (Resources.Load("Prefabs/Pages UI/NowLoadingPanel") as GameObject);
		if (_loadingIndicatorObject == null)
		{
			_loadingIndicatorObject= GameObject.Instantiate(_loadingIndicatorPrefab);
			_loadingIndicatorObject.name = FullScreenLoading.ObjectName;
			
			GameObject camera = GameObject.Find("Camera");
			if(camera){
				_loadingIndicatorObject.transform.parent = camera.transform;
				_loadingIndicatorObject.transform.localPosition = Vector3.zero;
				_loadingIndicatorObject.transform.localScale = Vector3.one;
			}
			_loadingIndicatorObject.SetActive(false);
		}
		// Uses Unity's overloaded null test, so a component destroyed together with its object is
		// fetched again from the newly instantiated panel.
		if(_loadingIndicator == null){
			_loadingIndicator = _loadingIndicatorObject.GetComponent<FullScreenLoading>();
		}
		return _loadingIndicator;
	}

	/// <summary>
	/// Reading this property calls GetLoading, so it instantiates the panel if it does not exist
	/// yet.
	/// </summary>
	public static bool IsLoading
	{
		get
		{
			return GetLoading().gameObject.activeInHierarchy;
		}
	}

	/// <summary>
	/// Shows half loading with no icon delay, runs the task synchronously on the calling thread,
	/// then requests the hide with its short delay.
	/// </summary>
	public static void ShowHalfLoadingBeforeFinish(Action task)
	{
		showLoadingIndicator(false, 0f);
		task();
		hideHalfLoadingIndicator();
	}

	/// <summary>
	/// Shows half loading at once with no icon delay. When withFairy is false, the icon is hidden
	/// on the same component before it is returned.
	/// </summary>
	public static FullScreenLoading showHalfLoadingIndicatorNow(bool withFairy = true)
	{
		FullScreenLoading loading = showLoadingIndicator(false, 0f);

		if (!withFairy)
		{
			loading.HideIcon();
		}

		return loading;
	}
	
	/// <summary>
	/// The icon delay applies only to half loading; full loading ignores it.
	/// </summary>
	public static FullScreenLoading showLoadingIndicator(bool isFullLoading = false, float showIconDelay = 0.5f){

		FullScreenLoading Loading = GetLoading();
		if(!isFullLoading){
			Loading.showHalfLoading(showIconDelay);
		} else {
			Loading.showFullLoading();
		}
		return Loading;
	}
	
	/// <summary>
	/// The hide methods do nothing until GetLoading has created the panel, because each of them
	/// reads the component that GetLoading cached.
	/// </summary>
	public static void hideFullLoadingIndicator(){
		if(_loadingIndicatorObject){
			_loadingIndicator.hiddenFullLoading(0.2f);
		}
	}
	
	public static void hideHalfLoadingIndicator(){
		if(_loadingIndicatorObject){
			_loadingIndicator.hiddenHalfLoading(0.02f);
		}
	}

	public static void ForceHideHalfLoadingIndicator()
	{
		if(_loadingIndicatorObject){
			_loadingIndicator.ForceHidenHalfLoading();
		}
	}
	
	/// <summary>
	/// This indicator is kept across scene loads by DontDestroyOnLoad, is not parented under the
	/// camera, and starts inactive; callers activate it.
	/// </summary>
	public static GameObject GetSocketConnectingIndicator(){
	if (_socketConnectingIndicatorPrefab == null) _socketConnectingIndicatorPrefab = (Resources.Load("Prefabs/Connecting") as GameObject);
		if (_socketConnectingIndicatorObject == null)
		{
			_socketConnectingIndicatorObject= GameObject.Instantiate(_socketConnectingIndicatorPrefab);
			DontDestroyOnLoad(_socketConnectingIndicatorObject);
			_socketConnectingIndicatorObject.name ="Connecting";
			_socketConnectingIndicatorObject.SetActive(false);
		}
		return _socketConnectingIndicatorObject;
	}

	/// <summary>
	/// For each object, only the first matching component gets the order, checked in this sequence:
	/// UIPanel, SpriteRenderer, ParticleSystemRenderer, then a MeshRenderer that has a shared
	/// material. Other renderers on the same object keep their order.
	/// </summary>
	public static void ResetRenderOrder(GameObject obj, int order, bool withChildren = true)
	{

		bool renderOrderSpecifiedInThisLoop = false;

		UIPanel nguiPanel = obj.GetComponent<UIPanel>();
		if (nguiPanel)
		{
			nguiPanel.sortingOrder = order;
			renderOrderSpecifiedInThisLoop = true;
		}

		if (!renderOrderSpecifiedInThisLoop)
		{
			SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
			if (spriteRenderer)
			{
				spriteRenderer.sortingOrder = order;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if (!renderOrderSpecifiedInThisLoop)
		{
			ParticleSystemRenderer particleRenderer = obj.GetComponent<ParticleSystemRenderer>();
			if (particleRenderer)
			{
				particleRenderer.sortingOrder = order;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if (!renderOrderSpecifiedInThisLoop)
		{
			var meshRenderer = obj.GetComponent<MeshRenderer>();
			if (meshRenderer != null && meshRenderer.sharedMaterial != null)
			{
				meshRenderer.sortingOrder = order;
				renderOrderSpecifiedInThisLoop = true;
			}
		}

		// The recursive call omits withChildren, so it defaults to true and the entire subtree
		// below each child is reset. The alert builders pass false to touch only the panel root.
		if(withChildren)
		{
			for(int i = 0; i < obj.transform.childCount; i++)
			{
				var child = obj.transform.GetChild(i);
				ResetRenderOrder(child.gameObject, order);
			}
		}
	}

	/// <summary>
	/// This is the relative version of ResetRenderOrder: every object in the subtree is shifted by
	/// the same amount, so relative ordering among them is kept.
	/// </summary>
	public static void AddRenderOrder(GameObject obj, int orderIncreasement, bool withChildren = true)
	{
		
		bool renderOrderSpecifiedInThisLoop = false;
		
		UIPanel nguiPanel = obj.GetComponent<UIPanel>();
		if (nguiPanel)
		{
			// A panel gets the increment on both its sorting order and its NGUI depth. For
			// example, order 10 and depth 3 shifted by 5 become 15 and 8.
			nguiPanel.sortingOrder += orderIncreasement;
			nguiPanel.depth += orderIncreasement;
			renderOrderSpecifiedInThisLoop = true;
		}

		if (!renderOrderSpecifiedInThisLoop)
		{
			var widget = obj.GetComponent<UIWidget>();
			if (widget)
			{
				widget.depth += orderIncreasement;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if (!renderOrderSpecifiedInThisLoop)
		{
			SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
			if (spriteRenderer)
			{
				spriteRenderer.sortingOrder += orderIncreasement;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if (!renderOrderSpecifiedInThisLoop)
		{
			ParticleSystemRenderer particleRenderer = obj.GetComponent<ParticleSystemRenderer>();
			if (particleRenderer)
			{
				particleRenderer.sortingOrder += orderIncreasement;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if (!renderOrderSpecifiedInThisLoop)
		{
			var meshRenderer = obj.GetComponent<MeshRenderer>();
			if (meshRenderer != null && meshRenderer.sharedMaterial != null)
			{
				meshRenderer.sortingOrder += orderIncreasement;
				renderOrderSpecifiedInThisLoop = true;
			}
		}
		
		if(withChildren)
		{
			for(int i = 0; i < obj.transform.childCount; i++)
			{
				var child = obj.transform.GetChild(i);
				AddRenderOrder(child.gameObject, orderIncreasement);
			}
		}
	}

	/// <summary>
	/// Resets the spine shader.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="shaderName">Shader name.</param>
	public static void ResetSpineShader(GameObject obj, string shaderName = "Spine/Skeleton")
	{
		// Modifies the shared material, so every renderer using that material is affected. The
		// current shader is looked up again by its own name; if that lookup fails, shaderName is
		// tried, and if that also fails, the current shader is kept.
		var meshRenderer = obj.GetComponent<MeshRenderer>();
		if (meshRenderer != null && meshRenderer.sharedMaterial != null)
		{
			meshRenderer.sharedMaterial.shader = Shader.Find(meshRenderer.sharedMaterial.shader.name) ?? Shader.Find(shaderName) ?? meshRenderer.sharedMaterial.shader;
		}

		for(int i = 0; i < obj.transform.childCount; i++)
		{
			var child = obj.transform.GetChild(i);
			ResetSpineShader(child.gameObject);
		}
	}

	/// <summary>
	/// Resets the pariticles shader.
	/// </summary>
	/// <param name="obj">Object.</param>
	public static void ResetPariticlesShader(GameObject obj)
	{
		// Two pairs of shader names map to their Mobile variants; any other shader name is looked
		// up again as is. If Shader.Find returns null, the existing shader stays, and children are
		// processed recursively in the same way.
		var particles = obj.GetComponent<ParticleSystemRenderer>();
		if (particles && particles.sharedMaterial && particles.sharedMaterial.shader)
		{
			string shaderName = null;
			if (particles.sharedMaterial.shader.name == "Particles/Alpha Blended" || particles.sharedMaterial.shader.name == "Mobile/Particles/Alpha Blended")
			{
				shaderName = "Mobile/Particles/Alpha Blended";
			}
			else if (particles.sharedMaterial.shader.name == "Particles/Additive" || particles.sharedMaterial.shader.name == "Mobile/Particles/Additive")
			{
				shaderName = "Mobile/Particles/Additive";
			}
			particles.sharedMaterial.shader = Shader.Find(shaderName ?? particles.sharedMaterial.shader.name) ?? particles.sharedMaterial.shader;
		}
		for(int i = 0; i < obj.transform.childCount; i++)
		{
			var child = obj.transform.GetChild(i);
			ResetPariticlesShader(child.gameObject);
		}
	}

	/// <summary>
	/// Inserts the grid bottom inset object.
	/// </summary>
	/// <param name="grid">Grid.</param>
	public static void InsertGridBottomInsetObject(UIGrid grid)
	{
		// Adds a 1x1 UIWidget child at the grid's origin, on the grid's layer, so the grid holds
		// one more cell after the real items. A null grid is ignored.
		if (grid != null)
		{
			GameObject go = new GameObject(); // no need to instantinate
			go.transform.parent = grid.gameObject.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.layer = grid.gameObject.layer;
			UIWidget uiWidget = go.AddComponent<UIWidget>();
			uiWidget.width = 1;
			uiWidget.height = 1;
		}
	}

    /// <summary>
    /// Asks AP_Purchase_Setting how to cover ap_needed and branches on the method it returns. The
    /// returned alert can be null when no dialog is shown right away. Callbacks are run only from
    /// inside the dialogs or requests that a branch sets up.
    /// </summary>
    public static UIAlert showAPPurchaseDialog(int ap_needed, System.Action confirmCallback = null, System.Action cancelCallback = null, ProgressionSetting progressionSetting = null)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        var method_Data = AP_Purchase_Setting.Instance.getRefillMethod(ap_needed);
        UIAlert uialert = null;
        switch (method_Data.method)
        {
            // Shows the limit alert only once daily purchases have reached PurchaseLimit. Below
            // that limit this branch shows nothing, returns null and runs neither callback.
            case AP_Purchase_Setting.AP_Refill_Method.None:
                if (player.dailyAPPurchaseTimes >= AP_Purchase_Setting.Instance.PurchaseLimit)
                {
                    uialert = Utility.ShowAlertMessageBox(Localization.Get("AP_Purchase_Limit"), Localization.Get("AP_Purchase_Limit_message"), string.Empty, cancelCallback);
                }
                break;

            case AP_Purchase_Setting.AP_Refill_Method.Gem:
                // The gem path needs progressionSetting for the chances text, so a null value
                // returns null before any UI is shown.
                if (progressionSetting == null) return uialert;
                AP_Purchase_Data apData = method_Data.apData;
                if (apData != null)
                {
                    string title = Localization.Get("AP_Purchase_Title");
                    // Only the first reward entry and the first cost entry are read; an empty list
                    // throws when indexed.
                    string message = Localization.Format("AP_Purchase_Message", apData.RewardDataList[0].Value);
                    RewardType rewardType = apData.CostDataList[0].RewardType;
                    int costValue = apData.CostDataList[0].Value;
                    string assetId = apData.CostDataList[0].AssetId;
                    // The gem check runs at tap time, not when the dialog opens. With enough gems,
                    // a POST carrying gem_cost is sent behind half loading. On success, the gem
                    // use is logged, confirmCallback runs and loading is hidden. On failure,
                    // cancelCallback runs and loading is hidden.
                    System.Action confirmBack = () =>
                    {
                        int price = apData.CostDataList[0].Value;
                        if (player.GemsAmount >= price)
                        {
                            Hashtable jsonTable = new Hashtable();
                            jsonTable.Add("gem_cost", price);

                            APIRequest request = new APIRequest(APIPath.PurchaseAP, NetworkHandler.HTTP_METHOD_POST, jsonTable);
                            Utility.showLoadingIndicator(false);
                            APIRequester.Instance.SendAPIRequestWithResponse(
                                request,
                                (JSONNode responseJSONNode) =>
                            {
                                UserActivityStream.Instance.UseGemOnFeature("AP", price);
                                if (confirmCallback != null)
                                    confirmCallback();
                                Utility.hideHalfLoadingIndicator();
                            },
                                (WWW www, APIError apiError) =>
                            {
                                Trace("AP Purchase fail!!!!!");
                                if (cancelCallback != null)
                                    cancelCallback();
                                Utility.hideHalfLoadingIndicator();
                            },
                                (JSONNode modifiedDataNode) =>
                            {
                                Utility.hideHalfLoadingIndicator();
                                // Updates the local daily purchase count from the "me" node that
                                // the response returns, so the next dialog's chances text reflects
                                // this purchase.
                                player.dailyAPPurchaseTimes = modifiedDataNode["me"]["purchase_ap_count"].AsInt;
                            },
                                10f,
                                false
                            );
                        }
                        else
                        {
                            // This assignment happens inside the tap handler, after
                            // showAPPurchaseDialog has already returned, so it never changes the
                            // method's return value.
                            uialert = Utility.ShowAlertMessageBox(Localization.Get("GemNoEnoughTitle"), Localization.Get("GemNoEnoughMessage"), string.Empty, cancelCallback);
                        }
                    };
                    System.Action cancelBack = cancelCallback;
                    // Builds the text "(label remaining/limit)" from progressionSetting. For
                    // example, a limit of 5 with 2 purchases used gives "(... 3/5)". The None
                    // branch instead compares against AP_Purchase_Setting.Instance.PurchaseLimit.
                    string chances = "(" + Localization.Get("purchaseChances") + " " + (progressionSetting.APPurchaseLimit - MainGameController.RunningGame.playerInfo.dailyAPPurchaseTimes) + "/" + progressionSetting.APPurchaseLimit + ")";
                    uialert = Utility.ShowConfirmPurchaseDialog(title, message, rewardType, costValue, assetId, confirmBack, cancelBack, true, chances);
                }
                break;

            case AP_Purchase_Setting.AP_Refill_Method._30APItem:
            case AP_Purchase_Setting.AP_Refill_Method._FullAPItem:
                // The message shows the item count, the item name and the total AP, which is QTY
                // times the AP value stored for that asset id. For example, 2 items worth 30 each
                // give 60. A missing asset id in APValue_dict throws.
                string itemMessage = string.Format(Localization.Get("AP_Purchase_Item_Format"), method_Data.QTY, ((ItemData)method_Data.item.Setting).ItemName, method_Data.QTY * AP_Purchase_Setting.Instance.APValue_dict[method_Data.item.AssetId]);
                Hashtable info = new Hashtable();

                info.Add("itemID", method_Data.item.AssetId);
                info.Add("amount", method_Data.QTY);
                uialert = Utility.ShowConfirmPurchaseDialog(Localization.Get("AP_Purchase_Title"), itemMessage,
                    method_Data.item.RewardType, method_Data.QTY, method_Data.item.AssetId,
                    () =>
                    {
                        APIRequest request = new APIRequest(APIPath.UseItem, NetworkHandler.HTTP_METHOD_POST, info);
                        APIRequester.Instance.SendAPIRequestWithResponse(
                            request,
                            (JSONNode responseJSONNode) =>
                        {
                            // After the server accepts the request, the local item count is
                            // lowered by the quantity used. Unlike the gem path, this path shows
                            // no loading indicator.
                            player.itemDict[method_Data.item.AssetId].ItemQTY -= method_Data.QTY;
                            if (confirmCallback != null)
                                confirmCallback();
                        },
                            (WWW www, APIError apiError) =>
                        {
                            Trace("AP Purchase fail!!!!!");
                            if (cancelCallback != null)
                                cancelCallback();
                        }
                        );
                    },
                    cancelCallback
                    );
                break;
        }
        return uialert;
    }

	/// <summary>
	/// If a previous alert still exists and has a confirm button, nothing new is shown and null is
	/// returned; that alert's confirm instead opens the gem-shortage question. Otherwise the
	/// question is shown right away and returned.
	/// </summary>
	public static UIAlert ShowGemNotEnoughDialog()
	{
		if(lastAlert != null && lastAlert.buttonConfirm != null)
		{
			// Clear removes the old close handler as well, but the replacement opens
			// ShowConfirmDialog. That method calls CloseLastAlert, which closes the old alert
			// because it is still lastAlert.
			lastAlert.buttonConfirm.onClick.Clear();
			lastAlert.buttonConfirm.onClick.Add(new EventDelegate(() =>
				{
					string confirmTitle = Localization.Get("GemNoEnoughTitle");
					string confirmMessage = Localization.Get("GemNoEnoughAndAskMessage");
					Utility.ShowConfirmDialog(confirmTitle, confirmMessage, confirmCallback: () =>
                                                         {
						Utility.ShowGemShopDialog();
					});
				}
				
				));
			return null;
		}
		string title = Localization.Get("GemNoEnoughTitle");
		string message = Localization.Get("GemNoEnoughAndAskMessage");
		return Utility.ShowConfirmDialog(title, message, confirmCallback: () =>
		   {
			Utility.ShowGemShopDialog();
		});
	}

	/// <summary>
	/// The shop opens only when it is not in the blocked-systems dictionary. When it is blocked, a
	/// short toast shows that entry's tips instead, and onClose is never attached.
	/// </summary>
	public static void ShowGemShopDialog(bool inBattle = false, Action onClose = null)
	{
		if(!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Shop))
		{
			GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Shop/GemShopPopup") as GameObject, inBattle);
			popup_page.GetComponent<GemShopPopup>().onCloseCallBack = onClose;
		}
		else
		{
			PopupAlert.ShowAlertMessage(MainGameController.RunningGame.dict_blockSysGuide[GameSystemBlocker.BlockedSystemType.Shop].Tips, 
			                            2.0f, "eb3b1e", 10002, false);
		}
	}
	
	/// <summary>
	/// Each button closes the alert before running its callback, so a callback that opens another
	/// dialog becomes lastAlert cleanly. The labels are set after Show, and the NavBar blocker is
	/// released at the end so the bar stays usable.
	/// </summary>
	public static UIAlert ShowConfirmDialog(string title, string message, System.Action confirmCallback = null, System.Action cancelCallback = null, bool showCanelAndConfirmBtn = true, bool showChancesResetTime = false)
	{
		CloseLastAlert();
		
		UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400, null, string.Empty, showChancesResetTime);
		// With showCanelAndConfirmBtn false, only the confirm button is added and buttonCancel
		// stays unset.
		if(showCanelAndConfirmBtn)
		{
		var cancelButton = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
		alert.buttonCancel = cancelButton;
		cancelButton.onClick.Add(new EventDelegate(() =>
		                                           {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
			alert.Close(true, false);
			if(cancelCallback != null)
				cancelCallback();
		}));
		cancelButton.GetComponentInChildren<UILabel>(true).text = Localization.Get("cancel");
		}

        var confirmButton = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
        alert.buttonConfirm = confirmButton;
		confirmButton.onClick.Add(new EventDelegate(() =>
		                                            {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			alert.Close(true, false);
			if(confirmCallback != null)
				confirmCallback();
		}));

        var anchor = alert.border.bottomAnchor;
        alert.Show(new Vector2(0f, 0f));

        confirmButton.GetComponentInChildren<UILabel>().text = Localization.Get("confirm");

        ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;

		// Disables the blocker that IS_CLICKED = true may have turned on, without changing the
		// IS_CLICKED flag itself.
		if(NavBar.Instance != null)
		{
			NavBar.Instance.DisableBlocker();
		}

		return alert;
	}
	
	
		/// <summary>
		/// Always has both buttons; the confirm button comes from the VIP template, but its label
		/// is still set to the localized "confirm".
		/// </summary>
		public static UIAlert ShowConfirmVIPDialog(string title, string message, System.Action confirmCallback = null, System.Action cancelCallback = null, bool showChancesResetTime = false)
	{
		CloseLastAlert();
		
		UIAlert alert = UIAlert.create(title, message, UIAlert.Layout.HORIZONTAL, 550, 400, null, string.Empty, showChancesResetTime);
		var cancelButton = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
		alert.buttonCancel = cancelButton;
		cancelButton.onClick.Add(new EventDelegate(() =>
		                                           {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
			alert.Close(true, false);
			if(cancelCallback != null)
				cancelCallback();
		}));
		
		var confirmButton = alert.Add<UIButton>(UIAlert.VIPButtonTemplate);
		alert.buttonConfirm = confirmButton;
		confirmButton.onClick.Add(new EventDelegate(() =>
			                                            {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			alert.Close(true, false);
			if(confirmCallback != null)
				confirmCallback();
		}));
		
		var anchor = alert.border.bottomAnchor;
		alert.Show();

		cancelButton.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
		confirmButton.GetComponentInChildren<UILabel>().text = Localization.Get("confirm");
		
		ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;
		
		if(NavBar.Instance != null)
		{
			NavBar.Instance.DisableBlocker();
		}
		
		return alert;
	}

    /// <summary>
    /// createConfirm can return null. In that case the previous alert has already been closed and
    /// null is returned without touching lastAlert.
    /// </summary>
    public static UIAlert ShowConfirmPurchaseDialog(string title, string message, RewardType rewardType, int cost, string assetID = "", System.Action confirmCallback = null, System.Action cancelCallback = null, bool isLast = true, string chances = "")
    {

        CloseLastAlert();

        UIAlert alert = UIAlert.createConfirm(title, rewardType, cost, message, assetID, chances);
        if (alert != null)
        {

            alert.buttonCancel = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
            alert.buttonCancel.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
                // When isLast is false, the alert closes with the manual flag set and is never
                // stored in lastAlert, so a later CloseLastAlert leaves it alone.
                alert.Close(true, !isLast);
                if (cancelCallback != null)
                    cancelCallback();
            }));

            alert.buttonConfirm = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
            alert.buttonConfirm.onClick.Add(new EventDelegate(() =>
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
                alert.Close(true, !isLast);
                if (confirmCallback != null)
                    confirmCallback();
            }));

            // Only a Gold cost is checked against the player's balance here. If the balance is
            // short, the cost label turns red and confirm is disabled; other reward types keep
            // confirm enabled.
            if (rewardType == RewardType.Gold)
            {
                if (MainGameController.RunningGame.playerInfo.Gold.Value < cost)
                {
                    alert.costLabel.color = Color.red;
                    alert.buttonConfirm.isEnabled = false;
                }
            }
            // The callback given to Show puts the tutorial finger on the confirm button, but only
            // when the current tutorial step is DrawPet.
            alert.Show(new Vector2(0, 110f), () =>
                {
                    if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.DrawPet)
                    {
                        var pages = MainGameController.RunningGame.pageManager;
                        pages.TutorialControl.ShowFingerOnTarget(alert.buttonConfirm.GetComponent<UIWidget>(), TutorialManager.TutorialMode.Forcibly, () => { pages.TutorialControl.Hide(); });
                        pages.TutorialControl.FingerScale = Vector3.one;
                
                    }
                });
            alert.buttonCancel.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
            alert.buttonConfirm.GetComponentInChildren<UILabel>().text = Localization.Get("confirm");

            int order = GameConst.RenderOrder.Alert_Root;
            ResetRenderOrder(alert.panel.gameObject, order, false);

            if (isLast)
                lastAlert = alert;
            return alert;
        }

        return alert;
    }

	/// <summary>
	/// Each ShowMultiPurchaseDialog overload loads the same popup prefab and differs in which
	/// SetupPageData overload it calls. This one also replaces the reward icon with a texture
	/// loaded from bannerPath when the path is non-empty.
	/// </summary>
	public static  void ShowMultiPurchaseDialog(string bannerPath, RewardType rewardType, int cost, RewardData assetData,  int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0, PopupPageContainer.OnCloseDelegate onClose = null)
	{

		GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
		MultiPurchasePopup multi_purchase_popup = popup_page.GetComponent<MultiPurchasePopup>();
		if(multi_purchase_popup != null)
		{
			multi_purchase_popup.SetupPageData(rewardType, cost, assetData,  Limit,extraCost, monthlyCount);
			multi_purchase_popup.OnConfirmPurchase = confirmCallback;
			if(!string.IsNullOrEmpty(bannerPath))
			{
				multi_purchase_popup.imageFromFile.LoadTex(bannerPath);
				multi_purchase_popup.imageFromFile.gameObject.SetActive(true);
				multi_purchase_popup.m_RewardIcon.gameObject.SetActive(false);
			}
			multi_purchase_popup.onCloseDelegate = onClose;
		}
	}

	public static  void ShowMultiPurchaseDialog(RewardType rewardType, int cost, RewardData assetData, int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0, PopupPageContainer.OnCloseDelegate onClose = null)
	{
		
		GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
		MultiPurchasePopup multi_purchase_popup = popup_page.GetComponent<MultiPurchasePopup>();
		if(multi_purchase_popup != null)
		{
			multi_purchase_popup.SetupPageData(rewardType, cost, assetData,  Limit,extraCost, monthlyCount);
			multi_purchase_popup.OnConfirmPurchase = confirmCallback;
			
			multi_purchase_popup.onCloseDelegate = onClose;
		}
	}
	
	/// <summary>
	/// Neither this overload nor the currency-id overload below sets onCloseDelegate.
	/// </summary>
	public static void ShowMultiPurchaseDialog(string pointID, int currentPoint, int cost, RewardData assetData, int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0)
	{
		GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
		MultiPurchasePopup multi_purchase_popup = popup_page.GetComponent<MultiPurchasePopup>();
		if(multi_purchase_popup != null)
		{
			multi_purchase_popup.SetupPageData(pointID, currentPoint, cost, assetData, Limit, extraCost, monthlyCount);
			multi_purchase_popup.OnConfirmPurchase = confirmCallback;
		}
	}
	
	public static void ShowMultiPurchaseDialog(string currencyId, int cost, RewardData assetData, int Limit = 0, MultiPurchasePopup.OnConfirmPurchaseDelegate confirmCallback = null, int extraCost = 0, int monthlyCount = 0)
	{
		GameObject popup_page = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Common/MultiPurchasePopup") as GameObject, false);
		MultiPurchasePopup multi_purchase_popup = popup_page.GetComponent<MultiPurchasePopup>();
		if(multi_purchase_popup != null)
		{
			multi_purchase_popup.SetupPageData(currencyId, cost, assetData, Limit, extraCost, monthlyCount);
			multi_purchase_popup.OnConfirmPurchase = confirmCallback;
		}
	}
	
	/// <summary>
	/// The title is the localized "confirm" joined directly to actionString with no separator.
	/// </summary>
	public static UIAlert ShowConfirmUnlockDialog(string message,
	                                              string actionString,
	                                              RewardData consumeAsset,
	                                              System.Action confirmCallback = null, 
	                                              System.Action cancelCallback = null){
		
		CloseLastAlert();
		
		string title = Localization.Get("confirm") + actionString;
		
		int currentValue = RewardData.FindItemCurrentValue(consumeAsset.RewardType, consumeAsset.AssetId);
		// Computes the balance left after paying. For example, owning 3 with a cost of 5 gives -2,
		// and the confirm button below is disabled.
		int afterValue = currentValue - consumeAsset.Value;

		UIAlert alert = UIAlert.createUnlock(title, consumeAsset, message, currentValue, afterValue);
		UIButton cancelButton = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
		cancelButton.onClick.Add(new EventDelegate(() =>
		                                           {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
			alert.Close(true, false);
			if(cancelCallback != null)
				cancelCallback();
		}));
		
		UIButton confirmButton = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
		// Zero remaining is allowed, so spending the exact amount owned keeps confirm enabled.
		confirmButton.isEnabled = afterValue >= 0;
		confirmButton.onClick.Add(new EventDelegate(() =>
		                                            {
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
			alert.Close(true, false);
			if(confirmCallback != null)
				confirmCallback();
		}));	

		alert.ShowUnlock(new Vector2 (0, 110), () => { return; });
		cancelButton.GetComponentInChildren<UILabel>().text = Localization.Get("cancel");
		// An empty actionString falls back to the localized "confirm" for the button caption.
		confirmButton.GetComponentInChildren<UILabel>().text = actionString == string.Empty? Localization.Get("confirm") : actionString; 
		
		ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;
		return alert;

	}
	
	public static UIAlert ShowScrollListDialog(string title, string message,
	                                           GameObject elementPrefab,
	                                           List<object> dataList,
	                                           UIScrollModule.OnCellUpdate updateElement,
	                                           int itemHeight = 100,
	                                           bool isShowConfirmBtn = true,
	                                           bool isShowCloseBtn = true,
	                                           System.Action confirmCallback = null, 
	                                           System.Action cancelCallback = null,
	                                           string overWriteConfirmLabel = "",
	                                           string overWriteCancelLabel = "")
	{
		
		CloseLastAlert();
		
		UIAlert alert = UIAlert.CreateWithScrollView(title, message, UIAlert.Layout.HORIZONTAL, 550, 700);
		
		UIRect.AnchorPoint anchor = alert.border.bottomAnchor;
		
		if(isShowCloseBtn){
			UIButton cancelButton = alert.Add<UIButton>(UIAlert.CancelButtonTemplate);
			cancelButton.onClick.Add(new EventDelegate(() =>
			                                           {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
				alert.Close(true, false);
				if(cancelCallback != null)
					cancelCallback();
			}));
			// The bottom anchor follows the last button added, so when both buttons are shown, the
			// confirm button wins; with neither, the target is left as it was.
			anchor.target = (cancelButton.transform);
		}
		
		if(isShowConfirmBtn){
			UIButton confirmButton = alert.Add<UIButton>(UIAlert.ConfirmButtonTemplate);
			confirmButton.onClick.Add(new EventDelegate(() =>
			                                            {
				SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
				alert.Close(true, false);
				if(confirmCallback != null)
					confirmCallback();
			}));
			anchor.target = (confirmButton.transform);
		}
		
		// The anchor offset is set whether or not a button changed its target.
		anchor.Set(0, -80);	
		
		alert.Show();
		// The item size and element prefab are assigned after Show but before the pool coroutine
		// starts, so the pool is built with them.
		alert.scrollModule._listGrid.itemSize = itemHeight;
		
		alert.scrollModule.ElementPrefab = elementPrefab;
		alert.StartCoroutine(alert.scrollModule.initPool(6, updateElement, 1, 2));
		alert.scrollModule.SetDataList(dataList);
		
		alert.transform.localPosition = new Vector3(0,200, 0);
		ResetRenderOrder(alert.panel.gameObject, GameConst.RenderOrder.Alert_Root, false);
		lastAlert = alert;
		return alert;
	}

	#endregion
	#region string replacements
	/// <summary>
	/// ASCII encoding turns every non-ASCII character into '?', so inputs that differ only in such
	/// characters hash the same. The result is 40 lowercase hex characters.
	/// </summary>
	public static string sha1Hashed(string input)
	{
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);

		return sha1Hashed(inputBytes);
	}

	/// <summary>
	/// Each byte is written as two uppercase hex digits and the whole string is then lowercased,
	/// giving the same text as "x2".
	/// </summary>
	public static string sha1Hashed(byte[] inputBytes)
	{
		SHA1 sha1 = SHA1.Create();
		
		byte[] hash = sha1.ComputeHash(inputBytes);
		
		
		StringBuilder sb = new StringBuilder();
		
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("X2"));
		}
		return sb.ToString().ToLower();
	}
	
	public static string MD5Hashed(string input)
	{
		// Any failure, including a null input rejected by GetBytes, returns an empty string
		// instead of throwing. Success gives 32 lowercase hex characters of the ASCII bytes' MD5.
		try
		{
			StringBuilder strbuild = new StringBuilder();
			using (MD5 md5Hash = MD5.Create())
			{
				

				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hash =md5Hash.ComputeHash(inputBytes);

				for (int i = 0; i < hash.Length; i++)
				{
					strbuild.Append(hash[i].ToString("x2").ToLower());
				}
			}
			return strbuild.ToString();
			
		}catch(Exception)
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Writes each pair on its own tab-indented line with quotes, without commas and without
	/// escaping quotes in keys or values. For example, {a:1} gives "{\n\t\"a\" : \"1\"\n}".
	/// </summary>
	public static string DictionaryToString(Dictionary<string, string> dic)
	{
		string returnString = "{\n";
		foreach (KeyValuePair<string, string> kvp in dic)
		{
			returnString += "\t\"" + kvp.Key + "\" : \"" + kvp.Value + "\"\n";
		}
		returnString += "}";
		return returnString;
	}
	
	/// <summary>
	/// Each of the five colour block types maps to a sprite name; any other block type returns an
	/// empty string.
	/// </summary>
	public static string getPropertySpriteName(BlockType rune){
		switch (rune) {
		case BlockType.COLOR_RED:
			return "PetDetail_FireIcon";
		case BlockType.COLOR_BLUE:
			return "PetDetail_WaterIcon";
		case BlockType.COLOR_GREEN:
			return "PetDetail_WoodIcon";
		case BlockType.COLOR_YELLOW:
			return "PetDetail_ThunderIcon";
		case BlockType.COLOR_DARK:
			return "PetDetail_DarkIcon";
		default:
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Clan ids 1 to 4 have their own sprites; any other id, including 0 and negatives, falls back
	/// to the unknown icon.
	/// </summary>
	public static string getClanSpriteName(int clanID){
        switch (clanID)
        {
            case 1:
                return "raceicon_human";
            case 2:
                return "raceicon_natrual";
            case 3:
                return "raceicon_sprite";
            case 4:
                return "raceicon_machine";
			default:
				return "raceicon_unknown";
        }
	}

	/// <summary>
	/// Appends "_Round" to the base name, so id 2 gives "raceicon_natrual_Round" and an unknown id
	/// gives "raceicon_unknown_Round".
	/// </summary>
	public static string getClanSpriteRoundedName(int clanID){
		return getClanSpriteName(clanID) + "_Round";
	}

    #endregion
    #region extern extensions
    /// <summary>
    /// Yields lazily from start upward. Range(5, 3) gives 5, 6, 7, and a count of zero or less
    /// yields nothing instead of throwing.
    /// </summary>
    public static IEnumerable<int> Range(int start, int count)
	{
		for(int i = 0; i < count; ++i)
		{
			yield return start + i;
		}
	}

	/// <summary>
	/// Destroying the direct children of Transform
	/// </summary>
	/// <param name="trans"></param>
	public static void DestroyChildren(Transform trans){
		// The children are collected first because detaching them changes childCount and the child
		// indices during iteration.
		List<GameObject> children = new List<GameObject> ();
		for (int i = 0; i < trans.childCount; i++) {
			children.Add (trans.GetChild (i).gameObject);
		}

		// Each child is deactivated and detached at once because Destroy takes effect only at the
		// end of the frame; as a result, trans.childCount is 0 as soon as this returns.
		foreach (GameObject c in children) {
			c.SetActive (false);
			c.transform.parent = null;
			GameObject.Destroy(c);
		}
	}
	


	/// <summary>
	/// get the input values' gap between each of them
	///			e.g. { 10, 20, 30, 45, 66 }
	///			return { 0, 10, 10, 15, 21 }
	/// </summary>
	/// <returns>The gap.</returns>
	/// <param name="values">Values.</param>
	public static List<int> ValueGap(List<int> values){
		// The first slot is always 0, so an empty input still returns [0]; a non-empty input
		// returns one entry per value.
		List<int> gap = new List<int>();
		gap.Add(0);
		for (int i = 1; i < values.Count; i++) {
			gap.Add(values[i]-values[i-1]);
		}
		return gap;
	}

	/// <summary>
	/// Must be run as a coroutine. The wait uses scaled time, and fn runs once after it.
	/// </summary>
	public static IEnumerator Delay(float sec, System.Action fn){
		yield return new WaitForSeconds(sec);
		fn();
	}
	
	/// <summary>
	/// Polls fn once per frame until it returns true or sec of game time has passed; the caller
	/// cannot tell which of the two ended the wait. When sec is zero or less, fn is never called.
	/// </summary>
	public static IEnumerator WaitForSomething(float sec, Func<bool> fn)
	{
		float end = Time.time + sec;
		while (Time.time < end)
		{
			if (fn()) break;
			yield return null;
		}
	}
	
	/// <summary>
	/// Timer the specified dur with a action.
	/// </summary>
	/// <returns>The timer.</returns>
	/// <param name="dur">Dur.</param>
	/// <param name="fn">the action, please use param "f" to get right value for each frame</param>
	public static IEnumerator Timer(float dur, Action<float> fn, bool clamp = true){
		// Calls fn(0) first, then once per frame with the fraction of dur elapsed, then fn(1) once
		// at the end. For example, with dur 2, half a second in gives 0.25. A dur of zero or less
		// calls fn(0) and fn(1) in the same frame.
		float start = Time.time;
		float end = start + dur;
		float elapse = 0;
		fn(0);
		while (Time.time < end)	{
			elapse = Mathf.InverseLerp(start, end, Time.time);
			if (clamp) elapse = Mathf.Clamp01(elapse);
			fn(elapse);
			// Waits until the end of the frame, so Time.time has moved on when the loop checks it
			// again on the next frame.
			yield return Utility.eof;
		}
		fn (1);
	}
	
	/// <summary>
	/// Upgrades the UISprite on this transform, then, when withChild is set, walks the whole
	/// subtree the same way.
	/// </summary>
	public static void UpgradeBundleAtlas(Transform trans, bool withChild = true)
	{
		UISprite sprite = trans.GetComponent<UISprite>();
		if (sprite != null)
		{
			sprite.UpgradeBundleAtlas();
		}
		if (withChild && trans.childCount > 0)
		{
			for(int i = 0; i < trans.childCount;i++)
			{
				UpgradeBundleAtlas(trans.GetChild(i), withChild);
			}
		}
	}

	//a是否在b的区间
	public static bool Between(int a, int b, int range)
	{
		// The test is inclusive: a=7, b=10 with range 3 is true, and with range 2 it is false. A
		// negative range always gives false.
		if (a >= b)
		{
			return (a - b <= range);
		}
		else
		{
			return (b - a <= range);
		}
	}

	/// <summary>
	/// Same inclusive absolute-difference test for floats, compared with CompareTo; a=1.5, b=1.0
	/// with range 0.5 is true.
	/// </summary>
	public static bool Between(float a, float b, float range)
	{
		if (a >= b)
		{
			float value = a-b;
			return value.CompareTo(range) <=0;
		}
		else
		{
			return (b - a).CompareTo(range)<=0;
		}
	}

	/// <summary>
	/// Groups the rewards by asset_type and then by asset_id, summing their values. Two entries
	/// with type 1 and id "a" worth 5 and 3 merge into one RewardData worth 8. A null node gives an
	/// empty dictionary.
	/// </summary>
	public static Dictionary<int, Dictionary<string, RewardData>> ConvertJsonToRewardData(JSONNode rewards)
	{
		if (rewards != null)
		{
			var RewardAccum = new Dictionary<int, Dictionary<string, RewardData>>();
			foreach (JSONNode r in rewards.AsArray)
			{
				int assetType = r["asset_type"].AsInt;
				string assetId = r["asset_id"];
				int value = r["value"].AsInt;
				if (!RewardAccum.ContainsKey(assetType))
				{
					RewardAccum[assetType] = new Dictionary<string, RewardData>();
				}
				if (!RewardAccum[assetType].ContainsKey(assetId))
				{
					RewardAccum[assetType][assetId] = new RewardData();
					RewardAccum[assetType][assetId].RewardType = (RewardType)assetType;
					RewardAccum[assetType][assetId].AssetId = assetId;
				}
				// Reads "value" again instead of using the local above, so both reads give the
				// same number.
				RewardAccum[assetType][assetId].Value += r["value"].AsInt;
			}
			
			
			return RewardAccum;
		}
		return new Dictionary<int, Dictionary<string,RewardData>>();
	}
	
	/// <summary>
	/// Reports whether a store refresh time has passed since the time saved under "StoreLastTime".
	/// A blocked shop returns false, and no saved time returns true. The saved seconds are
	/// converted with the server timezone before being compared with ServerTime, and any exception
	/// inside returns false.
	/// </summary>
	public static bool CheckStoreRefreshed()
	{
		if(MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Shop))
			return false;
		
		if (PlayerPrefs.HasKey("StoreLastTime"))
		{
			var time = UnixtimeToDateTime(PlayerPrefs.GetInt("StoreLastTime"));
			try
			{
				// Example with untriggered refresh hours 6 and 18, and a save made yesterday at
				// 20:00. At 05:00 today, if FindValue yields the 6 entry, the test below is true.
				// Yesterday's 06:00 and 18:00 are both earlier than the save, so the result is
				// false. At 07:00 this inner test fails, and the later loop finds today's 06:00 is
				// at or after the save, so it returns true.
				if (GameTime.Instance.ServerTime.Date > time.Date)
				{
					if (GameTime.Instance.ServerTime.Hour < ServerSettingManager.Instance.dict_StoreSetting.FindValue(x=>!x.Value.triggered).startHour)
					{
						foreach(var storeSetting in ServerSettingManager.Instance.dict_StoreSetting)
						{
							if (storeSetting.Value.triggered == false)
							{
								if(time.Date.AddHours(storeSetting.Value.startHour) > time)
								{
									return true;
								}
							}
						}
						return false;
					}
				}
				// Reached on the same day, or when the current hour is no longer before the chosen
				// start hour. It returns true when some untriggered start hour has been reached
				// today and today's start moment is at or after the saved time.
				foreach(var storeSetting in ServerSettingManager.Instance.dict_StoreSetting)
				{
					if (storeSetting.Value.triggered == false)
					{
						if(GameTime.Instance.ServerTime.Hour >= storeSetting.Value.startHour)
						{
							if(GameTime.Instance.ServerTime.Date.AddHours(storeSetting.Value.startHour) >= time)
							{
								return true;
							}
						}
					}
				}
				return false;
			}
			catch
			{
				// Any exception in the checks above, for example FindValue finding no entry,
				// counts as not refreshed.
				return false;
			}
		}
		return true;
	}

    /// <summary>
    /// Applies the preset passives when given and the window's defaults otherwise.
    /// </summary>
    public static void ShowPVPSkillTestBox(Action<int[]> onContinue, int[] presetPassives = null)
    {
        var goTemp = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/PVP/SkillTest/PVPTestSkillWindow") as GameObject, false);
        var window = goTemp.GetComponent<PVPSkillTestWindow>();
        if (presetPassives != null)
        {
            window.setSkills(presetPassives);
        }
        else
        {
            window.loadDefault();
        }

        // The window is destroyed only after onContinue has received the chosen array.
        window.OnContinue = (int[] arr) =>
            {
                onContinue(arr);
                GameObject.Destroy(window.gameObject);
            };
    }

    public static void ShowRewardListPopup(RewardData[] rewardList, bool withDelay = false, RewardType rewardType = RewardType.NONE, int amount = 0, string assetId = "")
    {
        GameObject p = CommonMethod.ShowPopUpPage(UnityEngine.Resources.Load("Prefabs/PageControllers/PetTablePage/GachaBoxPopup") as GameObject, false);
        // The reward sound plays even if the popup fails to appear.
        SoundManger.PlaySound(SoundManger.SoundEffectType.reward_getAll);
        if (p != null)
        {
            GachaBoxPopup rewardListPopup = p.GetComponent<GachaBoxPopup>();
            rewardListPopup.InitPage();
            rewardListPopup.SetRewards(rewardList.ToList(), withDelay);
            if (rewardType != RewardType.NONE)
            {
                rewardListPopup.SetCurrency(rewardType, amount,assetId);
            }
        }
    }

	public static void Redirect(GameSystem system)
	{
		// The click sound plays for every system, including those whose case below does nothing.
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		MainSceneController mainSceneController = MainSceneController.Instance;

		switch (system)
		{
			case GameSystem.SYSTEM:
			{
				break;
			}
			case GameSystem.BATTLE:
			case GameSystem.Stage:
			case GameSystem.Story:
			{
				MainPageController.instance.OnChapterClicked(null, ChapterDifficulty.Normal);
				break;
			}
			case GameSystem.GM:
			{
				break;
			}
			case GameSystem.GUILD:
			{
				mainSceneController.OnClick_PageGuild(false);
				break;
			}
			case GameSystem.MAIL:
			{
				MainPageController.instance.onMailClick(null);
				break;
			}
			case GameSystem.PvP:
			{
				MainPageController.instance.OnPVPClicked(null);
				break;
			}		
			case GameSystem.Friend:
			{
				mainSceneController.OnClick_PageFriend();
				break;
			}
			case GameSystem.SignInReward:
			{
				MainPageController.instance.onDailySigninClicked();
				break;
			}
			case GameSystem.Summon:
			{
				mainSceneController.OnClick_PageSummon();
				break;
			}
			case GameSystem.CMS:
			{
				break;
			}
			case GameSystem.Auth:
			{
				break;
			}
			case GameSystem.Mall:
			{
				mainSceneController.OnClick_PageShop();
				break;
			}
			case GameSystem.Pet:
			{
				// The pet page opens only when pet level-up is not blocked; otherwise a short red
				// toast shows the unlock requirement.
				if(!MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PetLevelUp))
					mainSceneController.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_Summon();
				else
				{
					PopupAlert.ShowAlertMessage(Localization.Get("unlock_require_3"), 
					                            2.0f, "ff0000", 10002, false);
				}
				break;
			}
			case GameSystem.God:
			{
				mainSceneController.pageTeam.GetComponent<CharacterMenuControllerPage>().OnClick_God();
				break;
			}
			case GameSystem.PushNotification:
			{
				break;
			}
			case GameSystem.Achievement:
			case GameSystem.Quest:
			{
				MainPageController.instance.OnRewardClick(null);
				break;
			}
			case GameSystem.Coop:
			{
				MainPageController.instance.coopBattleClicked(null);
				break;
			}
			case GameSystem.User:
			{
				break;
			}
			case GameSystem.VIP:
			{
				mainSceneController.OnClick_PageShop();
				break;
			}
			case GameSystem.ClockTower:
			{
				// Does nothing without a MainSceneController. When clock tower is blocked, it
				// shows that entry's tips and returns early; otherwise it logs the page view,
				// builds the page and pushes it as a new navigation layer.
				if(mainSceneController)
				{
					Dictionary<GameSystemBlocker.BlockedSystemType, BlockSysGuide> dict 
						= MainGameController.RunningGame.dict_blockSysGuide;
					if(dict.ContainsKey(GameSystemBlocker.BlockedSystemType.ClockTower))
					{
						PopupAlert.ShowAlertMessage(dict[GameSystemBlocker.BlockedSystemType.ClockTower].Tips, 
						                            2.0f, "eb3b1e", 10002, false);
						return;
					}
					Transform parent = mainSceneController._controllerContainer.transform;

					UserActivityStream.Instance.ViewPage("ClockTower_View");

					GameObject go = GameObject.Instantiate(Resources.Load("Prefabs/Pages UI/StageSelection/ClockTowerPagePanel")) as GameObject;
					ClockTowerChapter cpage = go.GetComponent<ClockTowerChapter>();
					MainGameController.RunningGame.pageManager.PushNewNavPageLayer(cpage, parent, true);
				}
				break;
			}
			case GameSystem.Explore:
			{
				MainPageController.instance.onMaterialStageClicked(null);
				break;
			}
			case GameSystem.PVPTower:
			{
				MainPageController.instance.ToPVPTowerPage();
				break;
			}
		}
	}

	/// <summary>
	/// Counts how many of the battle's missions appear in the player's recorded cleared missions
	/// for that chapter and battle.
	/// </summary>
	public static int GetNumOfCrownFromBattle(GameEngine_Battle.BattleObject battleObj){

		// Decide how many missions are clear
		int numOfCrown = 0;
		Newtonsoft.Json.Linq.JArray battleRecord = null;
		string key = "battle_mission";
		// These two chapter ids read their records from "event_battle_mission" instead of
		// "battle_mission".
		if(battleObj.ChapterId == "997" || battleObj.ChapterId == "998"){
			key = "event_battle_mission";
		}
		// Walks the chapter entries of the meta node, then the battle entries inside the matching
		// chapter. The inner break stops after the matching battle, but the outer loop still scans
		// the remaining chapters.
		foreach(var p in MainGameController.RunningGame.playerInfo.MetaNode[key] as JObject) {
			if(p.Key == battleObj.ChapterId) {
				foreach(var b in p.Value as JObject) {
					if(b.Key == battleObj.BattleId) {
						battleRecord = b.Value.ToObject<JArray>();
						break; // since it only has one battleID
					}
				}
			}
		}

		foreach (GameEngine_Battle.BattleMission q in battleObj.Meta.Missions) {
			if(battleRecord != null) {
				foreach(JToken m in battleRecord) {
					// JToken.ToString of a plain value gives its text without quotes, so numeric
					// and string ids compare alike. Missions "1", "2" and "3" against a record of
					// [1, "3"] give 2.
					if(m.ToString() == q.SerialId) {
						numOfCrown++;
						break;
					}
				}
			}
		}
		return numOfCrown;
	}

	/// <summary>
	/// Non-consumable items always pass. For consumables, each failed check shows a notice alert
	/// and returns false. The explore-item check after the switch applies to every consumable type.
	/// </summary>
	public static bool CheckUseItemAvailable(ItemData itemdata)
	{
		PlayerData player = MainGameController.RunningGame.playerInfo;

		if(itemdata.Item_Type == ItemData.ItemType.consumable)
		{
			ItemData.ConsumableItem consumeItem =
				    (ItemData.ConsumableItem)itemdata.Consumable_Item;

			switch(consumeItem)
			{
				case ItemData.ConsumableItem.Ap_item:
				{
					if(itemdata.Item_id == "9001005") //crystal bottle
					{
						if(player.APAmount >= player.APMaxLimit)
						{
							Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("apItemUseFail"));
		            		return false;
						}
					}
					break;
				}
				case ItemData.ConsumableItem.Pvp_item:
				{
					if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.PVP))
					{
						Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("pvpItemUseFail_Blocked"));
						return false;
					}

					// When no PvP info is loaded, the PvP item passes without checking the
					// challenge count.
					if(player.PvPInfo != null)
					{
						if(player.PvPInfo.ChallengeRemain >= player.PvPInfo.ChallengeLimit)
						{
							Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("pvpItemUseFail"));
							return false;
						}
					}
					break;
				}
				case ItemData.ConsumableItem.GuildRaid_item:
				{
					if(MainGameController.RunningGame.dict_oriBlockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Guild))
					{
						Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("guildRaidItemUseFail_Blocked"));
						return false;
					}

					if(player.guildData == null)
					{
						Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("guildRaidItemUseFail_NoGuild"));
						return false;
					}

					if(!Utility.IsGuildBossBattleOpen())
					{
						Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("guildRaidItemUseFail_RaidNotOpen"));
						return false;
					}

					// Uses whole days since joining, so a member who joined 23 hours ago fails,
					// while one who joined 24 hours ago passes.
					if(GameTime.Instance.ServerTime.Subtract(UnixtimeToDateTime(player.guildData.MemberList[player.UserID].DataGuildMember.JoinDate)).Days < 1)
					{
						Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("guildRaidItemUseFail_Jointime"));
						return false;
					}

					// A member who already has 3 or more boss battles left is refused.
					if(player.DataGuildMember.BossBattleLeft >= 3)
						{
							Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("guildRaidItemUseFail_Full"));
							return false;
						}
					break;
				}
			}

			//explore stamina item
			if(itemdata.Item_id == "4001008")
			{
				// Refused once exploreLeft has reached the exploreLimit of the current progression
				// setting.
				if(MainGameController.RunningGame.playerInfo.exploreLeft >= MainGameController.RunningGame.playerInfo.GetCurrentProgressionSetting().exploreLimit)
				{
					Utility.ShowAlertMessageBox(Localization.Get ("notice"), Localization.Get ("exploreItemUseFail"));
					return false;
				}
			}

			return true;
		}
		return true;
	}

	/// <summary>
	/// Does nothing when the title holder array is empty, so the sprite keeps its previous state.
	/// </summary>
	public static void GetDeathMatchTitle(string userID, UISprite sprite)
	{
		if(DeathMatchManager.instance.deathMatchTitleHolder.Length > 0)
		{
			// Positions beyond the fourth are capped at index 3. An absent user gets index -1 and
			// the sprite is hidden, with its name still set from index 0. For example, index 5
			// becomes 3 and the name ends in "4".
			int idx = Mathf.Min(Array.IndexOf(DeathMatchManager.instance.deathMatchTitleHolder, userID), 3);
			sprite.gameObject.SetActive(idx != -1);
			sprite.spriteName = "UI_PVPtitle_ f" + (idx + 1);
		}
	}

	#endregion

	public static string GetLansaviaTimerFormat (long sec)
	{
		long seconds = 0;
		long days = 0;
		long hours= 0;
		long minutes = 0;

		// days
		days = sec / 86400;
		// Each step keeps only the remainder, so hours stay below 24 and minutes and seconds stay
		// below 60 before formatting.
		sec = sec % 86400;

		hours = sec/ 3600; 		
		sec = sec % 3600;
				
		minutes = sec / 60;
		sec = sec % 60;
		seconds = sec;

		string formattedTimeString = string.Empty;

		// Days appear, unpadded, only when there is at least one. For example, 90061 gives
		// "1:01:01:01", while 3725 gives "01:02:05" with the days part omitted.
		if (days > 0)
		{
			formattedTimeString = days + ":" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");

		}
		else
		{
			formattedTimeString = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
		}
		
		return formattedTimeString;
	}

	/// <summary>
	/// Minutes are not capped at 60, so 3725 gives "62:05", and counts of 100 minutes or more widen
	/// past two digits.
	/// </summary>
	public static string GetLansaviaTimerOnlyMinuteSecond (long sec)
	{
		long seconds = 0;
		long minutes = 0;


		minutes = sec / 60;
		sec = sec % 60;
		seconds = sec;

		string formattedTimeString = string.Empty;

			{
				formattedTimeString = minutes.ToString("00") + ":" + seconds.ToString("00");
			}
			
		return formattedTimeString;
	}
	/// <summary>
	/// Uses the TimeSpan's component fields, so fractional seconds are dropped: 1.01:01:01.9 gives
	/// "1:01:01:01".
	/// </summary>
	public static string GetLansaviaTimerFormat(TimeSpan time)
	{


		string formattedTimeString = string.Empty;
		// Days counts only whole days, so a span of 23:59:59 stays in the three-part form.
		if (time.Days > 0)
		{
			formattedTimeString = time.Days + ":" + time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
			
		}
		else
		{
			formattedTimeString = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
		}


		
		return formattedTimeString;
	}
}
