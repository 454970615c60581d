/*
 * Builds and describes HTTP calls to the game server. An APIRequest records the path, method and
 * parameters, and captures the login state when it is constructed. initialize turns that into a
 * WWW object: it picks a base domain, encodes the parameters as a form, a JSON body or a query
 * string depending on the method, and attaches the shared headers from generalHeaders. The static
 * APICall helper builds a request and sends it through APIRequester, and FillInfo adds device
 * details to a parameter table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;

/// <summary>
/// Pairs an error code with a message; it is passed to failure callbacks together with the WWW
/// object.
/// </summary>
public struct APIError {
	public APIErrorCode code;
	public string message;
	
	public APIError(APIErrorCode code, string message) {
		this.code = code;
		this.message = message;
	}
}

public class APIRequest 
{
	public string _apiPath;
	public string _method;
	public Hashtable _parameters;
	public bool _authenication;
	public WWW _www;
    public string name = string.Empty;
	
	private string _fullPath = string.Empty;
	
	public string pack;
	public string time;
    
    public bool shouldRetry = false;
    public bool autoRetry = false;
    public bool dontShowError = false;
    public bool dontShowDataOutOfSync = false;
    
    public bool isBackground = false;
    public bool saveLog = false;
    public bool printLog = true;
    
	public APIRequest(string apiPath, string method) : this(apiPath, method, null) {
		
	}
	
	public APIRequest(string apiPath, string networkHandlerHttpMethod, Hashtable parameters)	{
		_apiPath = apiPath;
		_method = networkHandlerHttpMethod;
		_parameters = parameters;
		
		// Login state is read only once, here, so the user headers follow the state when the
		// request was built, not when initialize runs.
		_authenication = MainGameController.RunningGame.isUserLogined();
	}
    
    public float simLost = 0;
    
    	public static void Log(string path, Hashtable param)
	{
	}

	/// <summary>
	/// pack and time are copied into the headers when this runs, so values assigned after
	/// initialize are not sent.
	/// </summary>
	public void initialize() {
		// The system-property path always uses its own domain. Other paths use the sub-server
		// domain when one is set and the main domain otherwise, each followed by the API version.
		if(_apiPath.Equals(APIPath.SystemProperty)){
			_fullPath = APIPath.API_SYS_PROPERTY + APIPath.API_VERSION + _apiPath;
		}
		else if(String.IsNullOrEmpty(APIPath.API_SUBSERVER_DOMAIN)){
			_fullPath = APIPath.API_MAIN_DOMAIN + APIPath.API_VERSION + _apiPath;
		}else{
			_fullPath = APIPath.API_SUBSERVER_DOMAIN + APIPath.API_VERSION + _apiPath;
		}
        
		if(_method == NetworkHandler.HTTP_METHOD_POST) {
			WWWForm lWWWForm = new WWWForm();
            
            if(_parameters != null){
                foreach(string key in _parameters.Keys){                    
                    if(_parameters[key] != null){
                        // A list becomes indexed fields: key ids with ["a","b"] adds ids[0]=a and
                        // ids[1]=b, while an empty list still sends ids with an empty value.
                        if( _parameters[key].GetType() == typeof(List<string>))
                        {
                            int i = 0;
                            foreach (var item in (_parameters[key] as List<string>))
                            {
                                lWWWForm.AddField(key + "[" + i + "]", item);
                                i++;
                            }
                            if (i == 0)
                            {
                                lWWWForm.AddField(key, "");
                            }
                        }
                        else
                        {
                            lWWWForm.AddField(key, _parameters[key].ToString());

                        }
                    }else{
                        // A null value is sent as an empty field rather than skipped.
                        lWWWForm.AddField(key, "");
                    }
                }
            }

			// The form's own headers are the starting dictionary that the shared headers are added
			// to.
			Dictionary<string, string> headers = generalHeaders(lWWWForm.headers);            
			_www = new WWW(_fullPath, lWWWForm.data, headers);
		}
        
		else if(_method == NetworkHandler.HTTP_METHOD_JSON){
			string postContentOfJSON = "{}";
			// Only the node stored under the json key is sent; without that key the body is an
			// empty object.
			if (_parameters.ContainsKey("json")) 
				postContentOfJSON = (_parameters["json"] as JSONNode).ToString();
			
			Dictionary<string, string> formHeaders = new Dictionary<string, string>();
			formHeaders.Add("Content-Type", "text/json");
			// Content-Length is the UTF-8 byte count of the payload.
			formHeaders.Add("Content-Length", Encoding.UTF8.GetByteCount(postContentOfJSON).ToString());
			
			Dictionary<string, string> headers = generalHeaders(formHeaders);						
			UTF8Encoding encoding = new UTF8Encoding();
			_www = new WWW(_fullPath, encoding.GetBytes(postContentOfJSON), headers);
		}
        
		else{
			// Any other method is treated as a GET-style call: parameters go into the URL and no
			// body is sent.
			string query_str = paramtersToQueryStr(_parameters);			
			if(query_str.Length > 0){
				_fullPath += "?" + query_str;
			}
			
			Dictionary<string, string> headers = generalHeaders();
			_www = new WWW(_fullPath, null, headers);
		}
	}
	
    public void Test()
    {
        
    }
	/// <summary>
	/// Adds user agent, cookie, session, device, pack, time and build headers to the given
	/// dictionary or to a new one. When the request is authenticated, it also adds server prefix,
	/// user ID and a SHA-1 digest.
	/// </summary>
	private Dictionary<string, string> generalHeaders(Dictionary<string, string> formHeaders = null, string cookies = null)
	{
		Dictionary<string, string> headers;
		
		//Guard Statement
		try
		{
			if(formHeaders != null){
				headers = formHeaders;
			} else {
				headers = new Dictionary<string, string>();	
			}

			headers.Add("User-Agent", userAgent());		
	
			//Cookie share to each call
			headers.Add("Cookie", APIRequester.cookies);
			headers.Add("Session", APIRequester.session);
			
			headers.Add("X-SYMENIA-DEVICE-TYPE", (Utility.IsAndroidDevice() ? "android" : "ios"));
			headers.Add("X-SYMENIA-DEVICE", Config.DeviceID == null ? new string('0', 32) : Config.DeviceID);
			
			if(_authenication) {
				headers.Add("X-SYMENIA-SERVER-PREFIX", MainGameController.RunningGame.playerInfo.ServerPrefix);
				headers.Add("X-SYMENIA-USER", MainGameController.RunningGame.playerInfo.UserID);
				
				// The digest input is the HTTP method, a dollar sign and the user token, so the
				// same token gives a different digest per method.
				string digestInput = _method + "$" + MainGameController.RunningGame.playerInfo.UserToken;
				headers.Add("X-SYMENIA-DIGEST", Utility.sha1Hashed(digestInput));
			}

			headers.Add("X-SYMENIA-PACK", pack);
			headers.Add("X-SYMENIA-TIME", time);
			
			headers.Add("X-SYMENIA-BUILD", Config.BuildVersion);

            if(Nutaku.Unity.SdkPlugin.loginInfo.userId != null){
                headers.Add("X-SYMENIA-NKID", Nutaku.Unity.SdkPlugin.loginInfo.userId);
            }
		}
		catch
		{
			headers = new Dictionary<string, string>();
		}

		return headers;	
	}		
	
	private string userAgent()
	{
		//USER AGENT, with version, device model
		return String.Format("PuzzleRPG/{0} {1}/{2} {3}/{4}" 
											, Config.AppVersion
											, SystemInfo.deviceModel
											, SystemInfo.deviceType.ToString()
											, SystemInfo.operatingSystem
											, SystemInfo.deviceName);
	}
	
	/// <summary>
	/// Entries are joined with &amp;, and Hashtable order is not defined, so parameter order in the
	/// URL can vary. A list under ids with ["x","y"] gives ids%5B0%5D=x&amp;ids%5B1%5D=y, and an
	/// empty list gives ids=.
	/// </summary>
	private string paramtersToQueryStr(Hashtable paramters)
	{
		string postData = string.Empty;
		if (paramters != null)
		{
			int i = 0;
			foreach(DictionaryEntry kvp in paramters)
			{
				if (i>0)
				postData += "&";
				
				if (paramters[kvp.Key.ToString()].GetType() == typeof(List<string>))
				{
					int j = 0;
					foreach (var item in (paramters[kvp.Key.ToString()] as List<string>))
					{
						if (j > 0)
						postData += "&";

						postData += kvp.Key.ToString() + escapeURLToUppercase("[") + j + escapeURLToUppercase("]") + "=" + escapeURLToUppercase(item);
						j++;
					}
					if (j == 0)
					{
						postData += kvp.Key.ToString() + "=";
					}
				}
				else
				{
					postData += kvp.Key.ToString() + "=" + escapeURLToUppercase(kvp.Value.ToString());
				}
				i++;				
			}
		}		
		return postData;		
	}
    
    private string escapeURLToUppercase(string input)
    {
        string rtn= WWW.EscapeURL(input);
        var regex= new System.Text.RegularExpressions.Regex("%[a-f0-9]{2}");
        string resultString = regex.Replace(rtn,
                    delegate(System.Text.RegularExpressions.Match m)
                    { return m.Value.ToUpperInvariant(); });
        return resultString;
    }
	
	/// <summary>
	/// Wraps building and sending a request. The optional callbacks are null-checked, the response
	/// arguments are not passed to the error and update callbacks, and timeout and shouldRetry go
	/// straight to SendAPIRequestWithResponse.
	/// </summary>
	public static void APICall(string path, 
                               string httpMethod, 
                               Hashtable param, 
                               Action<JSONNode> callbackFn = null, 
                               Action errorCallbackFN = null, 
                               float timeout = 10, 
                               bool isBackground = false,
                               bool shouldRetry = false,
                               bool dontShowError = false,
                               Action dataUpdateCallback = null){
        APIRequest.Log(path, param);
        APIRequest request = new APIRequest(path, httpMethod, param);
        request.isBackground = isBackground;
        request.dontShowError = dontShowError;
		
		APIRequester.Instance.SendAPIRequestWithResponse(request, 
		                                                delegate(JSONNode responseJSONNode) {
		                                                    //success
                                                            if(callbackFn != null){
                                                                callbackFn(responseJSONNode);   
                                                            }
		                                                },
		                                                delegate(WWW www, APIError apiError) {
		                                                    //fail
                                                            if(errorCallbackFN != null){
                                                                errorCallbackFN();
                                                            }
		                                                },
        												delegate(JSONNode updated) {
		                                                    //update
                                                            if(dataUpdateCallback != null){
                                                                dataUpdateCallback();
                                                            }
                                                            // The data-update path also hides the half loading
                                                            // indicator after running the optional callback.
                                                            Utility.hideHalfLoadingIndicator();
		                                                },timeout, shouldRetry);
	}

	/// <summary>
	/// Usable as a success callback that only hides the half loading indicator.
	/// </summary>
	public static void APICallDefaultCallback(JSONNode node){
		Utility.hideHalfLoadingIndicator();
	}

    /// <summary>
    /// Writes device details into the given table, replacing any existing keys of the same names.
    /// </summary>
    public static void FillInfo(Hashtable param) {
        param["device"] = SystemInfo.deviceModel;
        param["debug"] = "false";
        if (Application.isMobilePlatform)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                param["os"] = "1";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                param["os"] = "3";
            }
            else
            {
                param["os"] = "5";
            }
        }
        else
        {
            param["os"] = "5";
        }
        param["width"] = Screen.width.ToString();
        param["height"] = Screen.height.ToString();
        param["memory"] = SystemInfo.systemMemorySize.ToString();
        // Only local-area reachability reports wifi; carrier data and no connection both report
        // 4G.
        param["network"] = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ? "wifi" : "4G";
        param["deviceId"] = Config.DeviceID;
    }
}
