/*
 * Plays a one-shot cut-in. Play shows the object, loads the pet's big icon and starts CutIn. CutIn
 * runs the Spine "Play" animation while it slides the pet from x -832 to 832, then deactivates the
 * object. Caller handlers stay on the animation state only while the run lasts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;

public class CutScene : MonoBehaviour {
    public UIPanel panel;
    public SkeletonAnimation animate;
    public UITexture pet;
    public AnimationCurve curve;

    /// <summary>
    /// Cut in cut screen
    /// </summary>
    /// <param name="data"></param>
    /// <param name="evt"></param>
    /// <param name="end"></param>
    public bool Play(GameEngine_Pet.PetSerializedData_v2 data, Spine.AnimationState.EventDelegate evt = null, Spine.AnimationState.StartEndDelegate end = null) {
        // Null data starts nothing and returns false.
        if (data != null) {
            gameObject.SetActive(true);
            pet.mainTexture = AssetsManager.CreatePetBigIconSpriteWithPetId(data.pet_id, -1, true);
            StartCoroutine(CutIn(data, evt, end));
            return true;
        } else
            return false;
    }

    IEnumerator CutIn(GameEngine_Pet.PetSerializedData_v2 data, Spine.AnimationState.EventDelegate evt, Spine.AnimationState.StartEndDelegate end) {
        var waitForTime = new WaitForEndOfFrame();
        Vector3 from = new Vector3(-832, 166, 40);
        Vector3 to = new Vector3(832, 166, 40);
        float delta = Time.deltaTime;
        pet.gameObject.SetActive(true);
        pet.transform.localPosition = from;
        animate.gameObject.SetActive(true);
        animate.state.SetAnimation(0, "Play", false);
        if (evt != null)
            animate.state.Event += evt;
        if (end != null)
            animate.state.End += end;
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_skill_cut_scene);
        TrackEntry entry = animate.state.GetCurrent(0);
        float curveT = 0;
        // The loop ends only once the curve's output reaches 1.
        while (curveT < 1) {
            // Progress follows the Spine track: a Time of 0.5 with an EndTime of 2 gives 0.25,
            // which the curve then reshapes.
            curveT = Mathf.Clamp01(entry.Time / entry.EndTime);
            curveT = curve.Evaluate(curveT);
            pet.transform.localPosition = Vector3.Lerp(from, to, curveT);
            yield return waitForTime;
        }
        // Snaps the pet to the end point whatever the last curve value was.
        pet.transform.localPosition = to;
        // Removing the handlers keeps them from piling up on the reused animation state across
        // cut-ins.
        if (evt != null)
            animate.state.Event -= evt;
        if (end != null)
            animate.state.End -= end;
        gameObject.SetActive(false);
    }
}
