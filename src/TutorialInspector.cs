/*
 * Base for prompt checkers that keep a list of PromptRoot objects, drop the entries that have
 * become null, and tell the rest to recheck. Subclasses supply checkPrompts and the sprite names
 * for a prompt.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class TutorialInspector{

    public  int refreshVersion;
    
    protected List<PromptRoot> catchedPromptList = new List<PromptRoot>();

	public enum PromptSystemType{
		None,
		PetPromptSys,
		GodPromptSys,
	}
    
    public enum PromptType{
        None,
		GeneralAlert,
		Pet_CanSummon, 
		Pet_CanStartUp,
		Pet_CanQualityUp,
		God_CanSummon,
		God_CanStartUp,
		God_CanLevelUp,
    }
    
    
    protected void Start(){

    }
    protected void Update(){

    }
    
    public abstract void checkPrompts();

    public virtual void checkSpecifyPrompt(string key){
    }
    
	protected void broadcastToAllPrompt(){
		// The index advances only when nothing was removed, because RemoveAt shifts the next item
		// into the current slot.
		for(int index = 0; index < catchedPromptList.Count;){
			var item = catchedPromptList[index];
			
			if(item == null){
				catchedPromptList.RemoveAt(index);
			}else{
                item.checkPrompt(true);
				index++;
			}
		}
    }
	
	public abstract List<PromptType> getPromptSpriteNameList(PromptRoot prompt, PromptRoot.PromptRootType rootType, string key = "", PromptType promptType=PromptType.None);
}
