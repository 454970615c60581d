/*
 * Queues notices and shows them one at a time in a stack under leftTop. PushCoop builds a coop
 * notice under waiting and appends it to showQueue. Whenever no insert is running, Update takes
 * the head of the queue and starts ShowNote, which keeps inserting set until it finishes. ShowNote
 * moves visible notices down, starts fading the oldest one when the stack is full, slides the new
 * one in, and then destroys any notices whose alpha has reached zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class NoticeCenter : MonoBehaviour {

    public Transform leftTop;
    public Transform waiting;
    
    public bool inserting;

    public int max = 5;

    public float sec = 5f;

    public AnimationCurve curve;

    [Header("- Prefabs -")]
    public GameObject prefabCoop;
    public GameObject prefabMission;

    public List <NoticeBasic> showQueue = new List <NoticeBasic>();
    public List <NoticeBasic> showing = new List <NoticeBasic>();

    void Update() {
        if (this.inserting) { return; }

        if (this.showQueue.Count > 0) {
            NoticeBasic note = this.showQueue[0];
            this.showQueue.RemoveAt(0);
            this.inserting = true;
            StartCoroutine( ShowNote(note) );
        }
    }

    public IEnumerator ShowNote(NoticeBasic note) {
        float dur = 0.3f;

        // 呼叫原本的淡出，然後一起下移
        for (int i = 0; i < this.showing.Count; ++i) {
            NoticeBasic other = this.showing[i];
            float alpha = other.widget.alpha;
            if (alpha.CompareTo(0f) > 0) {
                // The newest notice sits at the end of showing, so index Count-1 is at y -60 and
                // each older one is 130 lower. With three shown, index 0 moves from -320 to -450.
                float y1 = ((this.showing.Count - 1 - i) * -130f) - 60;
                float y2 = y1 - 130f;
                StartCoroutine(this.MoveDownNote(other, y1, y2, dur));
            }
        }
        // With a full stack the oldest shown notice starts fading; it is removed later by the
        // cleanup pass.
        if (this.showing.Count >= this.max) {
            this.showing[0].FadeOut(dur * 0.85f, 0.5f);
        }

        yield return new WaitForSeconds(dur * 0.9f);

        // 壓入清單
        this.showing.Add(note);
        note.transform.SetParent(this.leftTop);
        note.gameObject.SetActive(true);

        // 啓動淡出
        note.FadeOut();

        yield return StartCoroutine( this.MoveInNote(note, dur) );

        // 清掉已淡出的
        for (int i = 0; i < this.showing.Count; ) {
            if (this.showing[i].widget.alpha.CompareTo(0) <= 0) {
                NoticeBasic d = this.showing[i];
                d.gameObject.SetActive(false);
                d.transform.parent = null;
                Destroy(d.gameObject);
                this.showing.RemoveAt(i);
            } else {
                i++;
            }
        }

        // 處理完成
        this.inserting = false;
    }

    public IEnumerator MoveInNote(NoticeBasic note, float dur = 0.5f) {
        WaitForEndOfFrame wfe = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        // The notice slides horizontally from x -450 to -20 at y -60, which is the top slot used
        // by the stacking math in ShowNote.
        Vector3 left = new Vector3(-450, -60, 0);
        Vector3 right = new Vector3(-20, -60, 0);
        note.transform.localPosition = left;
        float r;
        // Alpha follows linear progress while position follows the curve, so the fade-in and the
        // slide can move at different paces.
        while (Time.time.CompareTo(end) < 0) {
            r = Mathf.InverseLerp(start, end, Time.time);
            note.widget.alpha = r;
            r = this.curve.Evaluate(r);
            note.transform.localPosition = Vector3.Lerp(left, right, r);
            yield return wfe;
        }
        note.transform.localPosition = right;
    }

    public IEnumerator MoveDownNote(NoticeBasic note, float y1, float y2, float dur = 0.5f) {
        WaitForEndOfFrame wfe = new WaitForEndOfFrame();
        float start = Time.time;
        float end = start + dur;
        float x = note.transform.localPosition.x;
        Vector3 from = new Vector3(x, y1, 0);
        Vector3 to = new Vector3(x, y2, 0);
        note.transform.localPosition = from;
        float r;
        while (Time.time.CompareTo(end) < 0) {
            r = Mathf.InverseLerp(start, end, Time.time);
            note.transform.localPosition = Vector3.Lerp(from, to, r);
            yield return wfe;
        }
        note.transform.localPosition = to;
    }


    /// <summary>
    /// The notice stays under waiting until ShowNote reparents it to leftTop and activates it.
    /// </summary>
    public void PushCoop(string room, JSONNode battle) {
        GameObject go = GameObject.Instantiate(this.prefabCoop) as GameObject;
        go.transform.SetParent(waiting);
        go.transform.Reset();

        NoticeCoop nc = go.AddMissingComponent<NoticeCoop>();
        nc.roomId = room;
        nc.Set(battle);

        this.showQueue.Add(nc);
    }
}
