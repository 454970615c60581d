/*
 * Reads and writes the text of chat templates. Preset messages can be overridden per user in
 * PlayerPrefs and otherwise fall back to localized defaults. Emoji templates map to a code string
 * built from the id.
 */
using UnityEngine;

public class ChatSystemConfig
{

    //聊天框的靜態資訊
    public static string loadTemplateString(int tenplateID, ChatTemplateDisplayController.TemplateMode mode = ChatTemplateDisplayController.TemplateMode.PresetMsg)
    {
        if (mode == ChatTemplateDisplayController.TemplateMode.PresetMsg)
        {
            PlayerData player = MainGameController.RunningGame.playerInfo;
            if (player != null)
            {
                // The key is the user ID followed by the id padded to two digits. For example, id
                // 3 gives UserID + "_chat_template_03"; with no saved value, the localized
                // "chat_template_03" is returned instead.
                string key = player.UserID + "_chat_template_" + tenplateID.ToString("D2");
                if (!PlayerPrefs.HasKey(key))
                {
                    return Localization.Get("chat_template_" + tenplateID.ToString("D2"));
                }
                else
                {
                    return PlayerPrefs.GetString(key);
                }
            }
            else
            {
                return Localization.Get("chat_template_" + tenplateID.ToString("D2"));
            }
        }
        else if (mode == ChatTemplateDisplayController.TemplateMode.Emoji)
        {
            // Pads the id to three digits, so id 7 gives "$F007".
            return "$F" + tenplateID.ToString("D3");
        }
        // Any other mode yields an empty string.
        return string.Empty;
        
        
    }
    public static void saveTemplateString(int tenplateID, string templateString)
    {
        PlayerData player = MainGameController.RunningGame.playerInfo;
        if (player != null)
        {
            string key = player.UserID + "_chat_template_" + tenplateID.ToString("D2");
            // Clearing a template deletes its key, so loadTemplateString goes back to the
            // localized default. Without a player, nothing is saved at all.
            if (string.IsNullOrEmpty(templateString))
                PlayerPrefs.DeleteKey(key);
            else
                PlayerPrefs.SetString(key, templateString);
            PlayerPrefs.Save();
        }
        
    }
    

}
