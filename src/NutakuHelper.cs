using UnityEngine;

/// <summary>
/// Lazy singleton wrapping a static Android Java helper class; constructing it off Android will
/// fail at the AndroidJavaClass call.
/// </summary>
public class NutakuHelper
{
	private static NutakuHelper _instance;
    private AndroidJavaClass helper;
    public static NutakuHelper Instance
	{
		get{
			if (_instance == null)
				_instance = new NutakuHelper();
			return _instance;
		}
	}
    private NutakuHelper(){
        helper = new AndroidJavaClass("nk.symenia.com.nksupport.NKHelper");
    }
    /// <summary>
    /// Turns Keep Screen On
	/// nutaku 設定顯示常開
    /// </summary>
	/// <param name="on">If set to <c>true</c> on.</param>
    public void TurnKeepScreenOn(bool on)
    {
        // Forwards the flag to the static Java method KeepScreenOn.
        helper.CallStatic("KeepScreenOn", on);
    }
}
