// Stand-in for the Nutaku SDK: NavigationDrawer, the SDK's side menu; the stand-in has no menu button and the drawer starts closed.
using UnityEngine;

namespace Nutaku.Unity
{
	public class NavigationDrawer
	{
		public static readonly NavigationDrawer Instance = new NavigationDrawer();

		public Component menuButton;
		public bool isActive;

		public void ShowDrawer() { isActive = true; }

		public void HideDrawer() { isActive = false; }
	}
}
