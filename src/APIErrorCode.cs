/// <summary>
/// The server's "error_code" of a failed answer (its text is localised as "code_MESSAGE", e.g.
/// "11024_OPENING_TIME_EXPIRED"); the negative codes are the client's own.
/// </summary>
public enum APIErrorCode
{
	_UNEXPECTED_API_RESPONSE = -2,
	_INTERNET_CONNECTION_ERROR = -1,
	_UNDER_MAINTENANCE = 11000,
	_REQUIRE_LOGIN = 11001,
	_ACCOUNT_SUSPEND_ALREADY = 11002,
	_USER_NOT_IN_GUILD = 11003,
	_DEBUG_USE_ERROR = 11004,
	_OPENING_TIME_EXPIRED = 11024,
	_REQUIRE_RELOGIN = 11025,
}
