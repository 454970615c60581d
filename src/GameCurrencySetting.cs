/*
 * Holds a currency's id, name, description and icon path, each read as a string from its JSON key.
 */
using SimpleJSON;

public class GameCurrencySetting
{
    public string id;
    public string name;
    public string description;
    public string iconPath;

    public GameCurrencySetting(JSONNode json)
    {
        id = json["id"].Value;
        name = json["name"].Value;
        description = json["description"].Value;
        iconPath = json["icon_path"].Value;
    }
}
