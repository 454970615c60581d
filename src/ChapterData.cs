/*
 * Builds a chapter from a JSON node: it localizes the title, turns each "stage_list" entry into a
 * StageObject in list order, and reads crown thresholds for chapter rewards. The raw node stays in
 * dataNode for later reads.
 */
using System.Collections.Generic;
using SimpleJSON;
//chapter data
public class ChapterData
{
	public string title; //chapter name
	private List<StageObject> _stageList;//stage list
	public List<int> rewardRequests;
   	public int groupId; //userGroup
    public string chapterId;
	public ChapterDifficulty difficulty;

    public JSONNode dataNode;
	
	public ChapterData(JSONNode dataNode, int groupId, ChapterDifficulty difficulty){
		this.difficulty = difficulty;
		this.groupId = groupId;
		this.chapterId = dataNode["chapter_id"].Value;
		
		this.dataNode = dataNode;
		this.title = Localization.Get(dataNode["chapter_name"].Value);
		
		JSONArray stageListNode = dataNode["stage_list"].AsArray;
		
		this._stageList = new List<StageObject>();
		
		foreach(JSONNode stageNode in stageListNode)
		{					
			this._stageList.Add(new StageObject(stageNode));	
		}
        // When the chapter_crown_rewards check fails the list stays empty; otherwise it holds
        // exactly three thresholds, crown_required_1 to crown_required_3, in that order.
        rewardRequests = new List<int>(0);

        if (dataNode["chapter_crown_rewards"] != null)
        {
            rewardRequests.Add(dataNode["chapter_crown_rewards"]["crown_required_1"].AsInt);
            rewardRequests.Add(dataNode["chapter_crown_rewards"]["crown_required_2"].AsInt);
            rewardRequests.Add(dataNode["chapter_crown_rewards"]["crown_required_3"].AsInt);
        }
    }
    public List<StageObject> StageList
    {
        get { return _stageList; }
    }

}
