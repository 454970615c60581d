/*
 * Popup that pages through a god's or pet's skill details by star level, from 1 up to the matching
 * star limit + 1, wrapping at both ends. Three SkillDetail panels sit inside swapArea at x = -640,
 * 0 and 640, holding the previous, current and next levels. A button press starts AreaMoveTo,
 * which slides swapArea 640 units over 0.3 seconds with both button colliders disabled. AreaMoveTo
 * then steps currentIndex, rotates the three panel references so the panel slid into view becomes
 * current, snaps everything back, and refills all three panels.
 */
using UnityEngine;
using System.Collections;
using System;
using GameEngine_Pet;

public class SkillDetailPopupPage : PopupPageContainer
{
    public UIPanel swapArea;
    public SkillDetail currentSkillDetail;
    public SkillDetail preSkillDetail;
    public SkillDetail nextSkillDetail;
    public UILabel preLabel;
    public UILabel nextLabel;
	public UIGrid pointGrid;
	public UISprite[] points;

    public UIButton btn_preTeam;
	public UIButton btn_nextTeam;

    public Coroutine coSwap;
	
	/// <summary>
	/// Star level now shown, starting at 1; it is set from the star data id + 1.
	/// </summary>
	public int currentIndex;

	private GodSerializedData _godData;
	private PetSerializedData_v2  _petData;
	private bool _isGod;
    private string _petId = string.Empty;
	
	/// <summary>
	/// Left empty, and base.Update is not called, so the container's per-frame update does not run
	/// here.
	/// </summary>
	protected override void Update ()
	{
	
	}
	
	public override void OnClose ()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
		base.OnClose ();
	}

	public void SetGodData (GodSerializedData godData)
	{
        _isGod = true;
		_godData = godData;
		currentIndex = godData.starData.Id + 1;
		
		for (int i = 0; i < points.Length; i++)
		{
			points[i].gameObject.SetActive(i <= ServerSettingManager.Instance.god_star_limit);
			
			if (i <= ServerSettingManager.Instance.pet_star_limit)
			{
				points[i].transform.parent = pointGrid.transform;
			}
			else
			{
				points[i].transform.parent = transform;
			}
		}
		pointGrid.Reposition();
        UpdateCurrentDetail (currentIndex);
	}
	
	public void SetPetData (PetSerializedData_v2 petData, string petId = "")
	{
        _isGod = false;
		_petData = petData;
        // Without star data the popup opens at level 1.
        if (petData != null && petData.starData != null)
        {
            currentIndex = petData.starData.ID + 1;
        }
        else
        {
            currentIndex = 1;
        }

        _petId = petId;

		// There is one dot per level: dots 0 through the limit are visible. Dots beyond the limit
		// are moved out of the grid, so Reposition lays out only the visible ones.
		for (int i = 0; i < points.Length; i++)
		{
			points[i].gameObject.SetActive(i <= ServerSettingManager.Instance.pet_star_limit);
			
			if (i <= ServerSettingManager.Instance.pet_star_limit)
			{
				points[i].transform.parent = pointGrid.transform;
			}
			else
			{
				points[i].transform.parent = transform;
			}
		}
		pointGrid.Reposition();
        UpdateCurrentDetail (currentIndex);
	}

    public void UpdateCurrentDetail (int currentIndex)
	{  
        if (_isGod)
        {
            currentSkillDetail.SetSkillData (_godData, currentIndex);
            // getOnly is true here, so the neighbour levels are computed without changing the
            // currentIndex field.
            preSkillDetail.SetSkillData (_godData, GetPreIndex (currentIndex, true));
            nextSkillDetail.SetSkillData (_godData, GetNextIndex (currentIndex, true));
        }
        else
        {
            currentSkillDetail.SetSkillData (_petData, currentIndex,_petId);
            preSkillDetail.SetSkillData (_petData, GetPreIndex (currentIndex, true),_petId);
            nextSkillDetail.SetSkillData (_petData, GetNextIndex (currentIndex, true),_petId);
        }

        preLabel.text = GetPreIndex (currentIndex, true).ToString ();
        nextLabel.text = GetNextIndex (currentIndex, true).ToString ();
        UpdatePoints (currentIndex);
	}
	
	public void UpdatePoints (int currentIndex)
	{   
		for (int i = 0; i < points.Length; i++)
		{
			// Dot i lights for level i + 1.
			points [i].spriteName = (i + 1 == currentIndex) ? "Dot_On" : "Dot_Off";
		}
	}
	
	public void ResetPosition (bool isNext)
	{	
		SkillDetail tmp = currentSkillDetail;
		
		SkillDetail pre = preSkillDetail;
		SkillDetail next = nextSkillDetail;

		// Sliding to next brings the old next panel to the centre; the old previous panel wraps
		// around to become the new next panel. Moving back does the mirror rotation.
		if (isNext)
		{
            currentSkillDetail = next;
            preSkillDetail = tmp;
            nextSkillDetail = pre;
		}
		else
		{
            currentSkillDetail = pre;
            preSkillDetail = next;
            nextSkillDetail = tmp;
		}
		
        currentSkillDetail.transform.localPosition = new Vector3 (0f, 74f, 0f);
        preSkillDetail.transform.localPosition = new Vector3 (- 640f, 74f, 0f);
        nextSkillDetail.transform.localPosition = new Vector3 (640f, 74f, 0f);
        // swapArea returns to 0 in the same step that the new current panel is put at 0, so the
        // view does not visibly jump.
        swapArea.transform.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Wraps below 1 to the top level. With a limit of 4 the levels run 1–5, so the level before 1
	/// is 5 and the level after 5 is 1.
	/// </summary>
	public int GetPreIndex (int currentIndex, bool getOnly = false)
	{
		currentIndex--;
		
        if(currentIndex < 1)
		{
            currentIndex = _isGod ? ServerSettingManager.Instance.god_star_limit + 1 : ServerSettingManager.Instance.pet_star_limit + 1;
		}
		
		if (!getOnly)
		{
			this.currentIndex = currentIndex;
		}
		
		return currentIndex;
	}
	
	public int GetNextIndex (int currentIndex, bool getOnly = false)
	{
		currentIndex++;
		
        if(currentIndex > (_isGod ? ServerSettingManager.Instance.god_star_limit + 1 : ServerSettingManager.Instance.pet_star_limit + 1))
		{
			currentIndex = 1;
		}
		
		if (!getOnly)
		{
			this.currentIndex = currentIndex;
		}
		
		return currentIndex;
	}

    public void moveToPreTeam ()
    {
		// Moving to the previous level slides the area right by 640, bringing the panel at -640 to
		// the centre.
		coSwap = StartCoroutine(AreaMoveTo (0f, 640f, -1));
    }

	public void moveToNextTeam ()
    {
		coSwap = StartCoroutine(AreaMoveTo (0f, -640f, 1));
    }
    
    private IEnumerator AreaMoveTo (float from, float to, int which)
    {
		btn_preTeam.GetComponent<BoxCollider>().enabled = false;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = false;

        var wait = new WaitForEndOfFrame();
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_changeTeam);
 
		// Starts from wherever swapArea already is. At x = 0 the elapsed time starts at 0, and the
		// loop runs until 0.3 seconds have passed.
		float percent = Mathf.InverseLerp (from, to, swapArea.transform.localPosition.x);
        float time = Mathf.Clamp01 (Mathf.Lerp (0f, 0.3f, percent));
		float timeAtLastFrame = Time.time;
		while(percent.CompareTo(1f) < 0)
		{
			yield return wait;
			time += (Time.time - timeAtLastFrame);
			timeAtLastFrame = Time.time;
			percent = Mathf.Clamp01 (Mathf.InverseLerp (0f, 0.3f, time));
			float x = Mathf.Lerp (from, to, percent);
			swapArea.transform.localPosition = new Vector3 (x, 0f, 0f);
		}
		swapArea.transform.localPosition = new Vector3 (to, 0f, 0f);
        yield return wait;
 
		// The index is stepped before the rotation and refill, so all three panels load around the
		// new level.
		if(which == 1)
		{
			currentIndex = GetNextIndex (currentIndex);
		}
		else if(which == -1)
		{
			currentIndex = GetPreIndex (currentIndex);
		}
        ResetPosition (which == 1);
		UpdateCurrentDetail (currentIndex);
        
		// Colliders come back one frame after the refill, so a press cannot start a new slide
		// mid-update.
		yield return wait;
		btn_preTeam.GetComponent<BoxCollider>().enabled = true;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
		coSwap = null;
    }
}
