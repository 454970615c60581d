/*
 * Pages through progression tiers with three detail panels: previous, current and next. The panels
 * sit side by side inside swapArea. A move slides swapArea by one page width over 0.3 seconds. It
 * then updates currentIndex, rotates the three panel references so the panel now in view becomes
 * current, snaps everything back to its base positions and refills the panels. Tier indices start
 * at 1 and wrap around at both ends. The dots show the current tier.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProgressionDetailPopupPage : PopupPageContainer
{
    public UIPanel swapArea;

    public NewProgressionDetail currentProgressionDetail;
    public NewProgressionDetail preProgressionDetail;
    public NewProgressionDetail nextProgressionDetail;

    public UILabel preLabel;
    public UILabel nextLabel;

    public UIGrid pointGrid;

    public UISprite[] points;

    public UIButton btn_preTeam;
    public UIButton btn_nextTeam;

    public Coroutine coSwap;
    public int currentIndex;

    private SimpleJSON.JSONNode _progressionNode;

    public override void OnClose()
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);
        base.OnClose();
    }

    /// <summary>
    /// Only as many dots as there are rank settings stay active inside the grid. The rest are
    /// hidden and moved out of it, so Reposition spaces only the visible dots.
    /// </summary>
    public void SetData(SimpleJSON.JSONNode progressionNode)
    {
        _progressionNode = progressionNode;
        currentIndex = MainGameController.RunningGame.playerInfo.progressionLevel;

        for (int i = 0; i < points.Length; i++)
        {
            points[i].gameObject.SetActive(i < ServerSettingManager.Instance.dict_ProgressionRankSetting.Count);
            if (i < ServerSettingManager.Instance.dict_ProgressionRankSetting.Count)
            {
                points[i].transform.parent = pointGrid.transform;
            }
            else
            {
                points[i].transform.parent = this.transform;
            }
		}

        pointGrid.Reposition();

        UpdateCurrentDetail(currentIndex);
    }

    public void UpdateCurrentDetail(int currentIndex)
    {
        currentProgressionDetail.SetData(currentIndex);
        preProgressionDetail.SetData(GetPreIndex(currentIndex, true));
        nextProgressionDetail.SetData(GetNextIndex(currentIndex, true));

        int previous = GetPreIndex(currentIndex, true);
        int next = GetNextIndex(currentIndex, true);

        // Each side label shows its neighbour's index minus one.
        preLabel.text = (previous - 1).ToString();
        nextLabel.text = (next - 1).ToString();

        UpdatePoints(currentIndex);
    }

    public void UpdatePoints(int currentIndex)
    {
        for (int i = 0; i < points.Length; i++)
        {
            // Dots are 0-based and tiers are 1-based, so dot 0 lights for tier 1.
            points[i].spriteName = (i + 1 == currentIndex) ? "Dot_On" : "Dot_Off";
        }
    }

    /// <summary>
    /// Rotates the references so no panel is rebuilt. On next, the old next becomes current, the
    /// old current becomes previous, and the old previous is reused as the new next. Resetting
    /// swapArea to zero at the same moment keeps the visible panel in place.
    /// </summary>
    public void ResetPosition(bool isNext)
    {
        NewProgressionDetail buffer = currentProgressionDetail;
        NewProgressionDetail pre = preProgressionDetail;
        NewProgressionDetail next = nextProgressionDetail;
        
        if (isNext)
        {
            currentProgressionDetail = next;
            preProgressionDetail = buffer;
            nextProgressionDetail = pre;
        }
        else
        {
            currentProgressionDetail = pre;
            preProgressionDetail = next;
            nextProgressionDetail = buffer;
        }

        currentProgressionDetail.transform.localPosition = new Vector3(0f, 410f, 0f);

        preProgressionDetail.transform.localPosition = new Vector3(-640f, 410f, 0f);

        nextProgressionDetail.transform.localPosition = new Vector3(640, 410f, 0f);

        swapArea.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Wraps below 1 to the last key of the rank settings, so tier 1 goes to the highest tier. With
    /// getOnly false it also stores the result in the field.
    /// </summary>
    public int GetPreIndex(int currentIndex, bool getOnly = false)
    {
        currentIndex--;
        if (currentIndex < 1)
        {
            currentIndex = ServerSettingManager.Instance.dict_ProgressionRankSetting.LastKey(0);
        }

        if (!getOnly)
        {
            this.currentIndex = currentIndex;
        }

        return currentIndex;
    }

    /// <summary>
    /// Wraps to 1 when the following index is not a rank key; for example, with keys 1 to 5, tier 5
    /// goes to 1.
    /// </summary>
    public int GetNextIndex(int currentIndex, bool getOnly = false)
    {
        currentIndex++;
        if (!ServerSettingManager.Instance.dict_ProgressionRankSetting.ContainsKey(currentIndex))
        {
            currentIndex = 1;
        }

        if (!getOnly)
        {
            this.currentIndex = currentIndex;
        }

        return currentIndex;
    }

    public void moveToPreTeam()
    {
        coSwap = StartCoroutine(AreaMoveTo(0f, 640f, -1));
    }

    public void moveToNextTeam()
    {
        coSwap = StartCoroutine(AreaMoveTo(0f, -640f, 1));
    }

    /// <summary>
    /// Both buttons' colliders are disabled for the whole slide, so a second move cannot start
    /// before this one ends.
    /// </summary>
    private IEnumerator AreaMoveTo(float from, float to, int which)
    {
        btn_preTeam.GetComponent<BoxCollider>().enabled = false;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = false;
        
        WaitForEndOfFrame co = new WaitForEndOfFrame();
        
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_changeTeam);
        
        // The slide starts from swapArea's current offset. animConst is elapsed time within the
        // 0.3 second duration, so a start at x = -320 on the way to -640 gives perTime 0.5, and
        // only 0.15 seconds remain.
        float perTime = Mathf.InverseLerp(from, to, swapArea.transform.localPosition.x);
        float animConst = Mathf.Clamp01(Mathf.Lerp(0f, 0.3f, perTime));
        float startTime = Time.time;
        
        while (perTime.CompareTo(1f) < 0)
        {
            yield return co;

            animConst += Time.time - startTime;
            startTime = Time.time;

            perTime = Mathf.Clamp01(Mathf.InverseLerp(0f, 0.3f, animConst));
            
            float newPos = Mathf.Lerp(from, to, perTime);
            swapArea.transform.localPosition = new Vector3(newPos, 0f, 0f);
        }
        swapArea.transform.localPosition = new Vector3(to, 0f, 0f);

        yield return co;
        
        // The index changes only after the slide ends. It is then followed by the panel rotation
        // and the refill, in that order.
        if (which == 1)
        {
            currentIndex = GetNextIndex(currentIndex);
        }
        else if (which == -1)
        {
            currentIndex = GetPreIndex(currentIndex);
        }
        
        ResetPosition(which == 1);
        UpdateCurrentDetail(currentIndex);
        
        yield return co;

        btn_preTeam.GetComponent<BoxCollider>().enabled = true;
        btn_nextTeam.GetComponent<BoxCollider>().enabled = true;
        
        coSwap = null;
    }
}
