using UnityEngine;
using System.Collections.Generic;

public class StoryNodePanel : MonoBehaviour {

    public List<StoryNodeGameObject> StoryNodeSpriteList;
    // Use this for initialization
    void Start () {
        // The list is created in Start, so it is null before Start runs.
        StoryNodeSpriteList = new List<StoryNodeGameObject>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Currently has no body, so calling it changes nothing.
    /// </summary>
    public void createStroyNodeLayout( List<StoryNode> storyNodeList ) {
    }
}
