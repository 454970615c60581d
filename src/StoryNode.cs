/*
 * Plain data for one story step: the speaking character with its slot, expression and image path,
 * plus the message, how it advances, and background image and music paths.
 */
using UnityEngine;

public class StoryCharacter {
    public int story_character_id;
    public CharacterPos story_character_position;
    public string name;
    public string expression;
    public string img_path;

    public override string ToString() {
        return "story_character_id: " + story_character_id 
            + "\n, name: " + name
            + "\n, expression: " + expression 
            + "\n, img_path: " + img_path;
    }
}

public class StoryNode {
    public StoryCharacter story_character;
    public string message;
    public bool is_click_to_next_step;
    public string bgImagePath;
    public string bgMusicPath;
    public int nodeID;

    public StoryNode() {
        // Created up front so CharacterSpritePanel can read story_character fields on any new node
        // without a null check.
        story_character = new StoryCharacter();
        // -1 until an id is assigned.
        nodeID = -1;
    }

    public string ToString() {
        return "story_character: [" + story_character.ToString() + "]" 
            + "\n, message: " + message 
            + "\n, is_click_to_next_step: " + is_click_to_next_step.ToString()
            + "\n, bgImagePath: " + bgImagePath
            + "\n, bgMusicPath: " + bgMusicPath; 
    }
}
