/*
 * Shows the first-purchase package popup under a fixed title. Closing it saves the tutorial step
 * first, then closes the page and raises OnPurchasePopupClosed.
 */
using UnityEngine;
using SimpleJSON;

public class FirstPurchasePackagePopupPage : PopupPageContainer
{
    public delegate void OnPurchasePopupClosedDelegate();
    public OnPurchasePopupClosedDelegate OnPurchasePopupClosed;

	protected new void Awake(){
		base.Awake ();
		this.TitleLabel.text = "首抽禮包";
	}

    public void OnClose()
    {
        Utility.showLoadingIndicator(false, 0.5f);
      

        // The callback ignores success, so the page closes and listeners are notified even when
        // saving the step fails.
        TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PurchasePackage1, true.ToString(), (bool success) =>
        {
            Utility.hideHalfLoadingIndicator();
            OnBeforeClosePage();
            if (OnPurchasePopupClosed != null) OnPurchasePopupClosed();
        });
		
    }

    
    private void OnBeforeClosePage()
    {
        base.OnClose();
    }
}
