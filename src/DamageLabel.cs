/*
 * Floating damage text. go, fade and Pop each move the label under the object named "drawAfter",
 * place it with random jitter around lastPos, store its alpha, set the text and start one of three
 * named coroutines. Each coroutine tweens alpha, scale and height and then destroys the label, so
 * every label is used once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DamageLabel : MonoBehaviour
{
    float _alpha = 1f;
    public void go(string damage, GameObject panel, Vector2 lastPos)
    {
        gameObject.transform.parent = GameObject.Find("drawAfter").transform;
        // Int Random.Range excludes the maximum, so the offset is -20 to 19 in x and -30 to 29 in
        // y.
        gameObject.transform.localPosition = new Vector3(lastPos.x + Random.Range(-20, 20), lastPos.y + Random.Range(-30, 30), 1f);
        gameObject.transform.localScale = Vector3.one;
        _alpha = gameObject.GetComponent<UILabel>().alpha;
        // The coroutine is started by name, so renaming animStart means changing this string too.
        StartCoroutine("animStart");
        gameObject.GetComponent<UILabel>().text = damage;
    }

    public void fade(string damage, GameObject panel, Vector2 lastPos)
    {
        gameObject.transform.parent = GameObject.Find("drawAfter").transform;
        gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        gameObject.transform.localPosition = new Vector3( lastPos.x + Random.Range(-20, 20),  lastPos.y + Random.Range(-30, 30), 1.0f);
        _alpha = gameObject.GetComponent<UILabel>().alpha;
        StartCoroutine("anim2Start");
        gameObject.GetComponent<UILabel>().text = damage;
    }

    public void Pop(string damage, GameObject panel, Vector2 lastPos) {
        gameObject.transform.parent = GameObject.Find("drawAfter").transform;
        gameObject.transform.localPosition = new Vector3(lastPos.x + Random.Range(-20, 20), lastPos.y + Random.Range(-30, 30), 1f);
        gameObject.transform.localScale = Vector3.one;
        _alpha = gameObject.GetComponent<UILabel>().alpha;
        StartCoroutine("anim3Start");
        gameObject.GetComponent<UILabel>().text = damage;
    }

    private IEnumerator animStart()
    {
        Vector3 position = gameObject.transform.localPosition;
        TweenAlpha.Begin(gameObject, 0.5f, _alpha);
        // The label rises 70 to 99 units over 0.5 s, fades out at 0.8 s and is destroyed 2.1 s
        // after it starts.
        float height = Random.Range(70, 100);
        // The target z is 0, not the z of 1 set on placement.
        TweenPosition.Begin(gameObject, 0.5f, new Vector3(position.x, position.y + height, 0));
        yield return new WaitForSeconds(0.8f);
        TweenAlpha.Begin(gameObject, 0.2f, 0);
        yield return new WaitForSeconds(1.3f);
        Destroy(gameObject);
    }

    private IEnumerator anim2Start()
    {
        // The label grows from zero over 0.25 s and holds until 0.9 s, then fades, rises and
        // shrinks to 0.3 over 0.5 s; it is destroyed at 2.7 s.
        gameObject.transform.localScale = Vector3.zero;
        TweenAlpha.Begin(gameObject, 0.25f, _alpha);
        TweenScale.Begin(gameObject, 0.25f, Vector3.one);
        yield return new WaitForSeconds(0.9f);
        TweenAlpha.Begin(gameObject, 0.5f, 0);
        Vector3 position = gameObject.transform.localPosition;
        float height = UnityEngine.Random.Range(70, 100);
        TweenPosition.Begin(gameObject, 0.5f, new Vector3(position.x, position.y + height, 0));
        TweenScale.Begin(gameObject, 0.5f, new Vector3(0.3f, 0.3f, 0.3f));
        yield return new WaitForSeconds(1.8f);
        Destroy(gameObject);
    }

    private IEnumerator anim3Start() {
        // The label overshoots to 1.5 in 0.15 s, then settles to 1 while drifting up 70 to 89
        // units over 1.8 s; it fades from 1.95 s and is destroyed at 3.45 s.
        gameObject.transform.localScale = Vector3.zero;
        TweenAlpha.Begin(gameObject, 0.15f, _alpha);
        TweenScale.Begin(gameObject, 0.15f, new Vector3(1.5f, 1.5f, 1.5f));
        yield return new WaitForSeconds(0.15f);
        TweenScale.Begin(gameObject, 0.10f, Vector3.one);
        Vector3 position = gameObject.transform.localPosition;
        float height = UnityEngine.Random.Range(70, 90);
        TweenPosition.Begin(gameObject, 1.8f, new Vector3(position.x, position.y + height, 0));
        yield return new WaitForSeconds(1.8f);
        TweenAlpha.Begin(gameObject, 0.25f, 0);
        yield return new WaitForSeconds(1.5f);
        Destroy(gameObject);
    }
}
