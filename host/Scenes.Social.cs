using UnityEngine;

// Mail, missions, friends, messages, leaderboard, settings and profile: the prefabs their pages
// come from, each carrying the controllers the code reads from it.
public static partial class Scenes
{
	// A prefab by path (Resources keeps it): it carries the game's component named like its last part.
	static GameObject Asset(string path)
	{
		return (GameObject)Resources.Load(path);
	}

	// The component T of a prefab, added once.
	static T On<T>(GameObject prefab) where T : Component
	{
		return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
	}

	static partial void SocialPrefabs()
	{
		// The mailbox lists its mails through a scroll pool of MailSelect rows; a row opens the mail's
		// popup, whose attachments are reward icons.
		On<UISprite>(Asset("Prefabs/Common/Control - Background"));  // a popup's dark background
		GameObject mailBox = Asset("Prefabs/PageControllers/Mail/MailBoxPage");
		On<UIPanel>(mailBox);
		On<UIScrollModule>(mailBox)._elePrefab = Asset("Prefabs/PageControllers/Mail/MailSelect");
		MailBoxPage box = mailBox.GetComponent<MailBoxPage>();
		Set(box, "mailPopup", Asset("Prefabs/PageControllers/Mail/MailPopupPage"));
		Set(box, "ClaimAllMailPopup", Asset("Prefabs/PageControllers/Mail/MailClaimAllPopup"));
		Set(Asset("Prefabs/PageControllers/Mail/MailPopupPage").GetComponent<MailPopupPage>(), "m_AttachmentPref", RewardIcon());
		MailClaimAllPopup claimAll = Asset("Prefabs/PageControllers/Mail/MailClaimAllPopup").GetComponent<MailClaimAllPopup>();
		((UIScrollModule)Get(claimAll, "m_ScrollModule"))._elePrefab = RewardIcon();
	}

	static partial void SocialPages(MainSceneController main)
	{
		MainPageController page = main.pageMain.GetComponent<MainPageController>();
		On<UIPanel>(main.pageMain);  // pages pushed over the main page take their render order from its panel
		page._mailBoxPagePrefab = Asset("Prefabs/PageControllers/Mail/MailBoxPage");
	}

	// The reward icon the game loads by path: a widget, with its pet icon a widget too.
	static GameObject RewardIcon()
	{
		GameObject icon = Asset("Prefabs/Common/RewardIconPrefab");
		On<UI2DSprite>(icon);
		On<UISprite>(On<RewardIconController>(icon).petIcon.gameObject);
		return icon;
	}

	static object Get(object target, string field)
	{
		return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}

	// A serialized field that a prefab would fill (protected in the game's class).
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}
}
