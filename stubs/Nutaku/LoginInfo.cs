// Stand-in for the Nutaku SDK: LoginInfo, who is signed in.
namespace Nutaku.Unity
{
	public class LoginInfo
	{
		public string userId;
	}
}
