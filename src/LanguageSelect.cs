/*
 * Rebuilds a language list from Config.Languages on each Show. Each entry displays the pair's
 * value, and clicking it passes the pair's key to the callback and hides the selector. The grid is
 * then re-laid out and the panel's scroll is reset.
 */
using UnityEngine;

using System;

public class LanguageSelect : MonoBehaviour
{
    public UIPanel panel;
    public UIGrid grid;

    public GameObject prefabChoice;

    public void Show(Action<string> callback)
    {
        // Clears the entries from any earlier Show so that entries are not repeated.
        grid.transform.DestroyChildren();

        foreach (var pair in Config.Languages)
        {
            // A local copy per iteration, so each click handler passes its own language key.
            string lang = pair.Key;

            var go = Instantiate(prefabChoice);
            go.transform.parent = grid.transform;
            go.transform.Reset();
            go.ResetRenderOrder(1);
            go.ResetRenderOrder(5, false);

            var label = go.transform.FindHiddenComponent<UILabel>("Label");
            label.text = pair.Value;

            var symbol = go.transform.FindHiddenComponent<UILabel>("Label (1)");
            var back = go.transform.FindHiddenComponent<UISprite>("Back");
            back.spriteName = "Langauge_BG";
            // Only "zh" and "en" get a symbol, a colour and a name; other keys keep the prefab's
            // symbol, colour and name.
            if (pair.Key == "zh")
            {
                symbol.text = "中";
                back.color = new Color(130f / 255, 195f / 255, 231f / 255);
                // Gives names such as "0_zh" and "1_en".
                go.name = 0 + "_" + lang;
            }
            else if (pair.Key == "en")
            {
                symbol.text = "EN";
                back.color = new Color(235f / 255, 149f / 255, 239f / 255);
                go.name = 1 + "_" + lang;
            }

            var button = go.GetComponent<UIButton>();
            EventDelegate.Set(button.onClick, () => 
            {
                if (callback != null)
                {
                    callback(lang);
                }
                gameObject.SetActive(false);
            });
        }

        grid.repositionNow = true;

        gameObject.SetActive(true);
        // Clearing the clip offset and resetting the position together scroll the list back to its
        // start.
        panel.clipOffset = Vector2.zero;
        panel.transform.localPosition = new Vector3(0, -150, 0);

    }
}
