/*
 * Base class for floating combat labels showing damage, heals, blocks or buff text. Each Show call
 * sets the text and a destroy time, then restarts the subclass's Show coroutine. Update watches
 * the destroy time and starts FadeOut, which destroys the object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public abstract class DamageDisplayer : MonoBehaviour
{
    public UILabel label;

    public bool isHeal;

    public int displayDamage;

    public bool justText;

    /// <summary>
    /// Holds the running Show coroutine so that a new Show call stops it before starting another.
    /// </summary>
    protected Coroutine last;

    public float timeForceDestroy;

    public bool destroying;

    protected readonly WaitForEndOfFrame eof = new WaitForEndOfFrame();

    public string displayText = string.Empty;

    public float destroyAfter = 1f;

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (!destroying)
        {
            float now = Time.time;
            // Once the deadline passes, all coroutines stop, including Show, and the 0.3 second
            // fade begins.
            if (now.CompareTo(timeForceDestroy) >= 0)
            {
                destroying = true;
                StopAllCoroutines();
                StartCoroutine(FadeOut());
            }
        }
        else if ((Time.time - timeForceDestroy).CompareTo(1f) >= 0)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    public virtual void ShowDamage(int damage)
    {
        isHeal = (damage < 0);
        // Repeated hits add up on one label: two calls with 5 show "10". isHeal follows only the
        // sign of the latest value.
        displayDamage += damage;
        displayText = displayDamage.ToString();
        timeForceDestroy = Time.time + destroyAfter;
        if (last != null)
        {
            StopCoroutine(last);
        }
        last = StartCoroutine(Show());
    }

    public virtual void ShowHeal(int heal)
    {
        isHeal = true;
        displayDamage += Mathf.Abs(heal);
        displayText = "+" + Mathf.Abs(displayDamage);
        // destroyAfter is a field, so the 1.25 set here also applies to later ShowDamage calls on
        // this label.
        destroyAfter = 1.25f;
        timeForceDestroy = Time.time + destroyAfter;
        if (last != null)
        {
            StopCoroutine(last);
        }
        last = StartCoroutine(Show());
    }

    public virtual void ShowBlock()
    {
        displayText = string.Empty;
        destroyAfter = 0.3f;
        timeForceDestroy = Time.time + destroyAfter;
        if (last != null)
        {
            StopCoroutine(last);
        }
        last = StartCoroutine(Show());
    }

    public virtual void ShowBuff(string desc)
    {
        label = GetComponent<UILabel>();
        label.trueTypeFont = AssetsManager.GetFontFromCache("MElleHK-Medium");
        label.fontSize = 20;
        // Depth is raised to at least 20 and is never lowered.
        if (label.depth < 20)
        {
            label.depth = 20;
        }
        justText = true;
        displayText = desc;
        destroyAfter = 2f;
        timeForceDestroy = Time.time + destroyAfter;
        if (last != null)
        {
            StopCoroutine(last);
        }
        last = StartCoroutine(Show());
    }

    protected abstract IEnumerator Show();

    protected virtual void SetLabel()
    {
        label = GetComponent<UILabel>();
        label.alpha = 1f;
        // Heals are shown in green and everything else in white.
        label.color = ((!isHeal) ? Color.white : Color.green);
        label.text = displayText;
    }

    protected virtual IEnumerator FadeOut()
    {
        float start = Time.time;
        float end = start + 0.3f;
        while (Time.time.CompareTo(end) < 0)
        {
            float alpha = Mathf.InverseLerp(start, end, Time.time);
            label.alpha = 1f - alpha;
            yield return eof;
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }
}
