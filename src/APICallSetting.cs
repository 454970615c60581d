/*
 * Bundles an APIRequest with its success, failure and data-update callbacks, plus a timeout and a
 * retry count.
 */
using UnityEngine;
using SimpleJSON;

public class APICallSetting {
	public APIRequest apiRequest;
	public APIRequester.OnAPISuccessResponse onSuccess;
	public APIRequester.OnAPIFailedResponse onFailed;
	public APIRequester.OnAPINeedUpdateResponse onDataModified;
	public float timeout = 15;
	public int retry = 30;
	
	/// <summary>
	/// Every field is assigned here, so the 15 and 30 initializers are always replaced by the
	/// caller's timeout and retry values.
	/// </summary>
	public APICallSetting(APIRequest apiRequest, APIRequester.OnAPISuccessResponse onSuccess, APIRequester.OnAPIFailedResponse onFailed,  APIRequester.OnAPINeedUpdateResponse onDataUpdate, float timeout, int retry) {
		this.apiRequest = apiRequest;
		this.onSuccess = onSuccess;
		this.onFailed = onFailed;
		this.timeout = timeout;
		this.retry = retry;
		this.onDataModified = onDataUpdate;
	}
}
