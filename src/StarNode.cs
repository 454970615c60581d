/*
 * Shows one node of a chain of star points linked through nextNode; a node with no next is the end
 * point and uses the "Evo" sprites. changeStage moves between Locked, CanActive and Activated:
 * from the starting stage (or from Locked, for Activated) it sets the visuals at once, otherwise
 * it plays a coroutine animation. Animating a node to Activated calls nextNode.activePoint midway,
 * so each activation opens the following node in turn.
 */
using UnityEngine;
using System.Collections;

public class StarNode : MonoBehaviour {
	public enum PointStage{
		defaultStage,
		Locked,
		CanActive,
		Activated
	}
	/// <summary>
	/// Starts at defaultStage, the enum's zero value, so the first changeStage call sets visuals
	/// without animating.
	/// </summary>
	protected PointStage stage;
	public UISprite point;
	public UISprite pointLight;
	public UISprite linkOff;
	public UISprite linkOn;
	public AnimatedProgressBar linkAni;
	public UISprite value_base;
	public StarNode nextNode;
	public UISprite icon;
	public UILabel lb_value;

	public int atkValue;
	public int hpValue;
	public int rhpValue;
	public string battleID;
	public System.Collections.Generic.List<ItemData> materialList;
	public int pointLevel;
	/// <summary>
	/// The link bar fills from 0 to 1 over 0.5 s, then the point pulses 1.2, 0.8, 1 over 0.12 +
	/// 0.08 + 0.05 = 0.25 s; stage becomes CanActive only at the end, so until then it keeps the
	/// earlier stage.
	/// </summary>
	protected IEnumerator playCanActiveAnimate(){
		if(linkAni != null){
			linkAni.setProgress(0, 0);
			linkAni.setProgress(1, 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		pointLight.gameObject.SetActive (true);
		pointLight.alpha = 0;
		CommonMethod.faldInOut (pointLight.gameObject, 1, 0.2f, 0);
		float time = 0.12f;
		if(nextNode != null){
			point.spriteName = "StarDot_Off";
		}else{
			point.spriteName = "Evo_Off";
		}
		CommonMethod.scaleTo (point.gameObject, new Vector3 (1.2f, 1.2f, 1.2f), time, 0);
		yield return new WaitForSeconds (time);
		if(nextNode == null){
			CommonMethod.TintTo(point.gameObject, Color.white, time);
		}
		time = 0.08f;
		CommonMethod.scaleTo (point.gameObject, new Vector3(0.8f,0.8f,0.8f), time, 0);
		yield return new WaitForSeconds (time);
		time = 0.05f;
		CommonMethod.scaleTo (point.gameObject, Vector3.one, time, 0);
		yield return new WaitForSeconds (time);
		onCanActiveAnuimateEnd ();
	}
	protected IEnumerator playActivatedAnimate(){
		// Blocks touches for 1.5 s while the pulse below runs; with a next node that is 0.12 +
		// 0.12 + 0.08 + 0.05 = 0.37 s of scaling.
		Utility.ShowTouchBlockAndDismissAfterDelay(1.5f);
		pointLight.alpha = 0;
		CommonMethod.faldInOut (pointLight.gameObject, 0, 0.2f, 0);
		float time = 0.12f;
		if (nextNode != null) {
			// The point shrinks to nothing, swaps to the lit sprite and opens the next node before
			// growing back.
			CommonMethod.scaleTo (point.gameObject, Vector3.zero, time, 0);
			yield return new WaitForSeconds (time);
			point.spriteName = "StarDot_On";
			nextNode.activePoint();
		}else{
			point.spriteName = "Evo_On";
			CommonMethod.TintTo(point.gameObject, Color.white, time);
		}
		time = 0.12f;
		CommonMethod.scaleTo (point.gameObject, new Vector3(1.2f,1.2f,1.2f), time, 0);
		yield return new WaitForSeconds (time);
		time = 0.08f;
		CommonMethod.scaleTo (point.gameObject, new Vector3(0.8f,0.8f,0.8f), time, 0);
		yield return new WaitForSeconds (time);
		time = 0.05f;
		CommonMethod.scaleTo (point.gameObject, Vector3.one, time, 0);
		yield return new WaitForSeconds( time );
	}
	protected void onCanActiveAnuimateEnd(){
		stage = PointStage.CanActive;
	}
	public void pointClicked(){
	}
	public void activePoint(){
		changeStage (PointStage.CanActive);
	}
	public void changeStage(PointStage targetStage){
		switch (targetStage) {
		case PointStage.Locked:
			// Locked applies only on a change: it hides the light, sets the unlit sprite and
			// empties the link bar.
			if (targetStage != stage) {
				stage = targetStage;
				pointLight.transform.localScale = Vector3.one;
				pointLight.gameObject.SetActive (false);
				if (nextNode == null) {
					point.spriteName = "Evo_Off";
				} else {
					point.spriteName = "StarDot_Off";
				}
				if (linkAni != null) {
					linkAni.setProgress (0, 0);
				}
			}
			break;
		case PointStage.CanActive:
			// From defaultStage, CanActive is applied at once with a full link bar; from Locked or
			// Activated it is animated instead.
			if (targetStage != stage || stage == PointStage.defaultStage) {
				if (stage == PointStage.defaultStage) {
					stage = targetStage;
					pointLight.gameObject.SetActive (true);
					if (linkAni != null) {
						linkAni.setProgress (1, 0);
					}
					if (nextNode == null) {
						point.spriteName = "Evo_Off";
						point.color = Color.white;
					} else {
						point.spriteName = "StarDot_Off";
					}
				}else{
					StartCoroutine(playCanActiveAnimate());
				}
			}
			break;
		case PointStage.Activated:
			if (targetStage != stage || stage == PointStage.defaultStage || stage == PointStage.Locked) {
				// From defaultStage or Locked, Activated is applied at once; from CanActive it is
				// animated, and the stage is set before the animation starts.
				if (stage == PointStage.defaultStage || stage == PointStage.Locked) {
					stage = targetStage;
					pointLight.gameObject.SetActive (false);
					if (nextNode == null) {
						point.spriteName = "Evo_On";
						point.color = Color.white;
					} else {
						point.spriteName = "StarDot_On";
					}
				}else{
					stage = targetStage;
					StartCoroutine(playActivatedAnimate());
				}
			}
			break;
		default:
			break;
		}
	}
}
