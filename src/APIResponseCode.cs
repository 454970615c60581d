/// <summary>
/// The server's "response_type" of a successful answer; NeedUpdate means the client's data is out of
/// sync and the caller's data-modified callback runs instead of the success one.
/// </summary>
public enum APIResponseCode
{
	NeedUpdate = 1,
}
