// Stand-in for the Nutaku SDK: Person, a user's profile.
namespace Nutaku.Unity
{
	public class Person
	{
		public string nickname;
	}
}
