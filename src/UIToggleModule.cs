/*
 * Flips a reactive flag on each button click and shows the widget only while the flag is on.
 * Subscribe fires at once with defaultStateOn, and the subscription ends with this component.
 */
using System;
using UniRx;
using UnityEngine;


public class UIToggleModule : MonoBehaviour
{
    public UIButton ClickBtn;
    public UIWidget ShowWhenActive;
    public bool defaultStateOn;
    public ReactiveProperty<bool> State = new ReactiveProperty<bool>();

    public void Awake() {
        ClickBtn.onClick.Add(new EventDelegate(OnClick));
        State.Value = defaultStateOn;
        
        State.Subscribe(x =>
        {
            ShowWhenActive.gameObject.SetActive(x);
        }).AddTo(this);
    }

    public void OnClick() {
        State.Value = !State.Value;
    }
}
