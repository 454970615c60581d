/*
 * Scrolls this object's material texture sideways while running; go() starts it with a speed set
 * from the object's width scale, and stop() halts it.
 */
using UnityEngine;

public class BackgroundTransition : MonoBehaviour {
	public float offsetX;
	public float offsetY;
	public bool _go;
	public float _speed = 0.005f;
	public float m = 1f;

	void Update () {
		if(_go) {
			offsetX += _speed * Time.deltaTime;
			// Keeps the offset from growing without bound; one full texture width is 1.
			if (offsetX > 1)
				offsetX--;
			gameObject.GetComponent<MeshRenderer>().material.mainTextureOffset = new Vector2(offsetX, offsetY);
		}
	}
	public void go() {
		_go = true;
		_speed = (400f / transform.localScale.x/0.85f)*m;// 400px / (寬度比例) / (螢幕延展率在全螢幕與無全螢幕不同)
	}
	public void stop() {
		_go = false;
	}
}
