using UnityEngine;

/// <summary>
/// Base of the API requester: the HTTP methods a request is sent with (the method name also goes
/// into the request digest).
/// </summary>
public class NetworkHandler : MonoBehaviour
{
	public const string HTTP_METHOD_GET = "GET";
	public const string HTTP_METHOD_POST = "POST";
	// POST with a JSON body ("json" parameter) instead of a form.
	public const string HTTP_METHOD_JSON = "JSON";
}
