/*
 * Shows one companion unlock criterion as a row with its description, plus either a finish tick
 * when it is met or a done-over-total progress label.
 */
using UnityEngine;

public class CompanionUnlockConditionBar : MonoBehaviour {
    
    public int completeNum;
    public int totalNum;
    public UILabel DescriptionLabel;
    public UILabel ProgressLabel;
    public GameObject finishTick;
    
    public void Setup(CompanionCriteriaSetting companionCriteriaSetting)
    {
        DescriptionLabel.text = companionCriteriaSetting.GetDescription();
        
        finishTick.SetActive(companionCriteriaSetting.IsCompleted());
        ProgressLabel.gameObject.SetActive(!companionCriteriaSetting.IsCompleted());

        // The key is the completed count and the value is the total, so 3 of 5 reads 3/5.
        var progress = companionCriteriaSetting.GetProgress();
        completeNum = progress.Key;
        totalNum = progress.Value;
        ProgressLabel.text = completeNum + "/" + totalNum;
    }

}
