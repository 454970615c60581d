using UnityEngine;

// The tutorial's part of the scene table: the main page's buttons that its guided steps point the
// finger at are sprites (the finger reads the target's widget).
public static partial class Scenes
{
	static partial void TutorialPages(MainSceneController main)
	{
		MainPageController page = main.pageMain.GetComponent<MainPageController>();
		foreach (UIButton button in new[] { page._mapBtn, page._questBtn, page.portalBtn, page.towerBtn })
			if (button.GetComponent<UIWidget>() == null) button.gameObject.AddComponent<UISprite>();
	}
}
