/*
 * Raises EleClicked for a list element. It uses the shared Utility.IS_CLICKED flag to ignore
 * clicks until the current one has been handled.
 */
using UnityEngine;

public class ListEleBase : MonoBehaviour {

	public delegate void EleClickedDelegate(ListEleBase sender);
	public EleClickedDelegate EleClicked;
	public bool dealyOnClick = false;
	// Use this for initialization
	void Awake () {
	}

	void Start () {
	
	}
	
	void Update () {
	
	}

	public void OnElementClicked(){
		if(Utility.IS_CLICKED)
			return;
		Utility.IS_CLICKED = true;
		if (dealyOnClick) {
						// Invoke looks the method up by its name string, so renaming
						// DelayOnElementClicked breaks the delayed path.
						Invoke ("DelayOnElementClicked", 0.2f);
				} else {
						DelayOnElementClicked();
				}
	}
	[Beebyte.Obfuscator.SkipRename]
	public void DelayOnElementClicked(){
		if(EleClicked != null) EleClicked(this);
		Utility.IS_CLICKED = false;

	}
}
