/*
 * Base class for the pet and god prompt inspectors, defining the prompt types they report and the
 * list of prompt roots that have asked for them. Subclasses fill their own sets in checkPrompts,
 * answer queries in getPromptSpriteNameList, which caches the asking PromptRoot, and then call
 * broadcastToAllPrompt so every cached root re-checks.
 */
using UnityEngine;
using System.Collections.Generic;
using GameEngine_Pet;

public abstract class PromptInspector {
	public enum PromptSystemType
	{
		None,
		PetPromptSys,
		GodPromptSys
	}
	
	/// <summary>
	/// Values consumed by Prompt.setupPromptType to pick a badge.
	/// </summary>
	public enum PromptType
	{
		None,
		GeneralAlert,
		Pet_CanSummon,
		Pet_CanStartUp,
		Pet_CanQualityUp,
		God_CanSummon,
		God_CanStartUp,
		God_CanLevelUp
	}

	/// <summary>
	/// Filled by subclasses' getPromptSpriteNameList and pruned of nulls by broadcastToAllPrompt.
	/// </summary>
	protected List<PromptRoot> 	    catchedPromptList = new List<PromptRoot>();
	/// <summary>
	/// Incremented by the subclasses on each full or single re-check.
	/// </summary>
	public int 						refreshVersion;
	public abstract void		checkPrompts();
	public abstract List<PromptType> getPromptSpriteNameList(PromptRoot prompt, PromptRoot.PromptRootType rootType, string key = "", PromptType promptType = PromptType.None);


	protected void Start () {}
	
	protected void Update () {}

	/// <summary>
	/// Does nothing unless a subclass overrides it.
	/// </summary>
	public virtual void checkSpecifyPrompt(string key)
	{}

	protected void broadcastToAllPrompt()
	{
		// The index advances only after a live entry; when a null is removed, the next entry
		// shifts into slot i and is checked on the following pass.
		for(int i=0; i<catchedPromptList.Count;)
		{
			PromptRoot prompt = catchedPromptList[i];
			if(prompt != null)
			{
				prompt.checkPrompt(false);
				i++;
			}
			else
			{
				catchedPromptList.RemoveAt(i);
			}
		}
	}
}
