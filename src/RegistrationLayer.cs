/*
 * Name-entry page of the registration flow. Submit pushes a pet-picking page that carries the
 * typed name, and dismiss goes back and shows the LoginManager's login panel and buttons again.
 */
using UnityEngine;

public class RegistrationLayer : PageControllerBase
{
    [SerializeField]
    UIInput _inputField;

    override public void pageSignature()
    {
        signature = PageSignature.RegistrationLayer;
    }

    void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        NavBar.Instance.SetUIMode(StartupUIMode, false);
    }

    public void Submit()
    {
		// An empty input value blocks the push; the default placeholder text is not counted
		// as input.
		if (_inputField.value.Length > 0) {
			// The pet-picking prefab is loaded from Resources on every submit, and its
			// PetPickingLayer receives the name before the page is pushed.
			var PersonalityLayer = Instantiate (Resources.Load ("Prefabs/Pages UI/LoginRegister/PetPicking")) as GameObject;
			var mLayer = PersonalityLayer.GetComponent<PetPickingLayer>();
			mLayer.DisplayName = _inputField.value;
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(mLayer, null, true);
		}
    }

	public void dismiss()
	{
		this.pageManager.OnBackButtonTapped ();
		
		var loginManager = GameObject.Find("LoginManager");
		if (loginManager != null)
		{
			LoginManager lm = loginManager.GetComponent<LoginManager>();
			lm.LoginPanel.gameObject.SetActive(true);
			lm.ShowButtons();
		}
	}



}
