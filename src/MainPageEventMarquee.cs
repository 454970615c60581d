/*
 * Runs a paged banner carousel with a row of page dots, and advances it automatically on a timer.
 * Add builds one banner under the wrap content and one dot under the points parent per entry, and
 * Clear destroys both lists. FixedUpdate scrolls to the next banner once loopSec has passed with
 * no press held, and only when there are at least two banners. When the scroll view settles on a
 * child, the centering callback runs UiSetup, which lights that banner's dot and restarts the
 * timer. Show(int) jumps to a banner directly and tweens the previous one out.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainPageEventMarquee : MonoBehaviour {
	//- Reference
	public Transform bannerTrans;
	public Transform pointsTrans;
	public UIGrid pointsGrid;
	public UIWrapContent bannerWrap;
	public UICenterOnChild wrapUiCenter;
	public UIScrollView bannerScrollView;
	public UISprite pointsBlack;
	
	//- Prefab
	[Header ("- Prefab -")]
	public GameObject prefab;
	public GameObject prefabPoint;
	
	//- Config
	[Header ("- Config -")]
	public float loopSec = 5.0f;
	
	//- Runtime
	public List<EventMarquee> marquees = new List<EventMarquee>();
	public List<UISprite> points = new List<UISprite>();
	/// <summary>
	/// Index of the banner currently shown; -1 means none yet, which keeps Show(int) from tweening
	/// out a previous banner on its first call.
	/// </summary>
	int marqueeShow = -1;
	/// <summary>
	/// Time of the last page change or release, and the start of the auto-advance interval.
	/// </summary>
	private float timeShow;
	private bool isPress;
	
	//- Function
	void Awake(){
		// Wires the centering callback so that drag or scroll results update the dots and timer
		// through UiSetup.
		wrapUiCenter.onCenter = UiSetup;
		
		this.timeShow = Time.time;
		this.isPress = false;
	}
	void FixedUpdate () {
		bool t = this.isPress;
		if (!t) {
			t = (marquees.Count < 2);
			if (!t) {
				// Advances only once elapsed >= loopSec, e.g. loopSec 5 and the last change at
				// 10s: nothing happens until Time.time reaches 15.
				t = ((Time.time - this.timeShow).CompareTo(loopSec) < 0);
				if (!t) {
					Show(false);
				}
			}
		}
	}
	
	public void Clear() {
		foreach (var tEventMarquee in marquees) {
			tEventMarquee.gameObject.SetActive(false);
			// Object.Destroy takes effect later in the frame, so deactivating and unparenting
			// first removes the banners and dots from their parents at once.
			tEventMarquee.transform.parent = null;
			
			Object.Destroy (tEventMarquee.gameObject);
		}
		marquees.Clear();
		
		foreach (var tP in points) {
			tP.gameObject.SetActive(false);
			tP.transform.parent = null;
			
			Object.Destroy (tP.gameObject);
		}
		points.Clear();
	}
	
	public void Add (BattleBannerSetting item) {
		var i = Object.Instantiate (prefab) as GameObject;
		i.SetActive (true);
		i.transform.parent = bannerWrap.transform;
		i.transform.Reset ();
		
		EventMarquee m = i.GetComponent<EventMarquee> ();
		m.data = item;
		m.loader.LoadTex(item.imgPath);
		// A held press stops auto-advance, and release restarts the full interval from that
		// moment.
		m.onPress = () => {
			this.isPress = true;
		};
		m.onRelease = () => {
			this.isPress = false;
			this.timeShow = Time.time;
		};
		marquees.Add (m);
		// Appends the 1-based position to the clone's name, so the second banner added ends in
		// "2".
		i.name += marquees.Count;
		
		var p = Object.Instantiate (prefabPoint) as GameObject;
		p.SetActive (true);
		p.transform.parent = pointsTrans;
		p.transform.Reset ();
		
		var up = p.GetComponent<UISprite> ();
		up.spriteName = "Dot_Off";
		points.Add (up);
		
		this.isPress = false;
	}
	
	public void Show (int i, bool withTween = true) {
		if (marquees.Count > 0) {
			//- Checking
			if (i < 0 || i >= marquees.Count) {
				// An out-of-range index falls back to the first banner, e.g. Show(5) with three
				// banners shows index 0.
				i = 0;
			}
			
			//- Reset
			foreach (var tE in marquees) {
				tE.enabled = false;
				tE.gameObject.SetActive (false);
			}
			
			foreach (var tS in points) {
				tS.spriteName = "Dot_Off";
			}
			
			// The previously shown banner is reactivated only so that it can play its exit tween.
			if (withTween && marqueeShow >= 0 && marqueeShow < marquees.Count) {
				EventMarquee tOldEm = marquees [marqueeShow];
				tOldEm.gameObject.SetActive (true);
				tOldEm.MoveOut ();
			}
			
			var em = marquees [i];
			em.transform.Reset ();
			em.gameObject.SetActive (true);
			em.image.depth = 10;
			em.image.alpha = 1.0f;
			em.box.enabled = true;
			em.enabled = true;
			em.UpdateTimer ();
			
			//- Show
			points [i].spriteName = "Dot_On";
			marqueeShow = i;
			
			this.timeShow = Time.time;
		}
	}
	/// <summary>
	/// Scrolls the view by one page and resets the timer; the dot update then follows through
	/// UiSetup when centering finishes.
	/// </summary>
	public void Show (bool isLeft) {
		this.bannerScrollView.ScrollToNext (isLeft);
		this.timeShow = Time.time;
	}
	
	public void UiSetup(GameObject centeredObject) {
		if (marquees.Count > 0) {
			//- Reset
			var index = 0;
			for (var i = 0; i < marquees.Count; i++) {
				// If the centered object is none of the banners, index stays 0.
				if (centeredObject == marquees [i].gameObject) {
					index = i;
					break;
				}
			}
			
			// Skips the work when the centered banner is already the shown one, so the timer is
			// not reset again.
			if (marqueeShow == index) {
				return;
			}
			
			//- Checking
			if (index < 0 || index >= marquees.Count) {
				index = 0;
			}
			
			//- Reset
			foreach (var tE in marquees) {
				tE.enabled = false;
			}
			
			foreach (var tS in points) {
				tS.spriteName = "Dot_Off";
			}
			
			//- Show
			var em = marquees [index];
			em.image.depth = 10;
			em.image.alpha = 1.0f;
			em.box.enabled = true;
			em.enabled = true;
			em.UpdateTimer ();
			
			points [index].spriteName = "Dot_On";
			marqueeShow = index;
			
			this.timeShow = Time.time;
		}
	}
	
	#region Callback
	public void OnEnable() {
		// Restarts the interval when the component is re-enabled, so it doesn't advance at once
		// after being hidden.
		this.timeShow = Time.time;
	}
	#endregion
}
