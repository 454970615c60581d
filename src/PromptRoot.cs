using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holder of the alert badges of one place in the UI (nav bar button, pet icon, detail page
/// button...). checkPrompt asks the pet or god PromptInspector which badges apply for its root type
/// and key, and keeps one Prompt child per badge.
/// </summary>
public class PromptRoot : MonoBehaviour
{
	public enum PromptRootType
	{
		NavBarPrompt,
		MultiTargetPrompt,
		SingleTargetPrompt,
		OwnedPrompt,
	}

	public PromptInspector.PromptSystemType systemType = PromptInspector.PromptSystemType.PetPromptSys;
	public PromptRootType rootType = PromptRootType.NavBarPrompt;
	[SerializeField]
	protected Prompt promptPrefab;

	private string m_Key = string.Empty;
	private PromptInspector.PromptType m_PromptType = PromptInspector.PromptType.None;
	private bool m_Disabled;

	public void setupProperty(string key, PromptInspector.PromptType promptType)
	{
		m_Key = key;
		m_PromptType = promptType;
	}

	/// <summary>
	/// Shows no badge from now on.
	/// </summary>
	public void Disable()
	{
		m_Disabled = true;
		ShowPrompts(new List<PromptInspector.PromptType>());
	}

	/// <summary>
	/// Refreshes the badges; recheck makes the inspector re-evaluate the player's data first.
	/// </summary>
	public void checkPrompt(bool recheck)
	{
		if (m_Disabled)
		{
			return;
		}
		PromptInspector inspector = systemType == PromptInspector.PromptSystemType.GodPromptSys ? MainGameController.RunningGame.godInspector : MainGameController.RunningGame.petInspector;
		if (inspector == null)
		{
			return;
		}
		if (recheck)
		{
			inspector.checkPrompts();
		}
		ShowPrompts(inspector.getPromptSpriteNameList(this, rootType, m_Key, m_PromptType));
	}

	private void ShowPrompts(List<PromptInspector.PromptType> types)
	{
		List<Prompt> prompts = new List<Prompt>();
		foreach (Transform child in transform)
		{
			Prompt prompt = child.GetComponent<Prompt>();
			if (prompt != null)
			{
				prompts.Add(prompt);
			}
		}
		for (int i = prompts.Count; i < types.Count && promptPrefab != null; i++)
		{
			Prompt prompt = Instantiate(promptPrefab, transform);
			prompt.transform.localScale = Vector3.one;
			prompts.Add(prompt);
		}
		for (int i = 0; i < prompts.Count; i++)
		{
			if (i < types.Count)
			{
				prompts[i].setupPromptType(types[i]);
			}
			else
			{
				prompts[i].transform.parent = null;
				Destroy(prompts[i].gameObject);
			}
		}
		UITable table = GetComponent<UITable>();
		if (table != null)
		{
			table.Reposition();
		}
	}
}
