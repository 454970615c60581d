/*
 * Sets a condition bar's title and fill amount. It shows the caller's text when given, or
 * otherwise the fill as a percentage, so 0.5 gives "50%".
 */
using UnityEngine;

public class ProgressionDetailConditionBar : MonoBehaviour
{
    public UILabel progressText;
    public UILabel titleText;
    public UISprite progressBar;

	public void Show(string conditionName, float progression, string progressionText = null)
	{
	    titleText.text = conditionName;
        progressBar.fillAmount = progression;
	    if (progressionText != null)
	    {
	        progressText.text = progressionText;
	    }
	    else
	    {
	        progressText.text = (progression*100) + "%";
	    }
	}
}
