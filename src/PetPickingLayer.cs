/*
 * Page for choosing a pet: the chosen object's name, together with the DisplayName set by the
 * registration page, goes to LoginManager.RegisterUser.
 */
using UnityEngine;

public class PetPickingLayer : PageControllerBase
{
    public string DisplayName;

    override public void pageSignature()
    {
        signature = PageSignature.PetPickingLayer;
    }

    void Start()
    {
        base.Start();

        title = "選擇主角星靈";
        pageManager.ShouldIgnoreTopBarHeight = true;
    }

	public void OnPetPicked(GameObject _g)
	{
		var loginManager = GameObject.Find("LoginManager");
		// If the scene has no LoginManager object, the pick does nothing.
		if (loginManager != null)
		{
			LoginManager lm = loginManager.GetComponent<LoginManager>();
			lm.RegisterUser(_g.name, DisplayName, pageManager);
		}
	}

}
