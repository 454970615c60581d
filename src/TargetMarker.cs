/*
 * Keeps a marker on a pet's position, visible only while core is in one of the listed play states
 * and no god cut scene is running. On, Off and Toggle show or hide it and return whether it ends
 * up shown. SetOrder stores a zero-based order and displays it one-based.
 */
using UnityEngine;

public class TargetMarker : MonoBehaviour {
    public CoreGameSystem core;
    public Pet pet;
    public UIWidget widget;
    public UILabel uiOrder;
    public int order = 0;

    void Update() {
        var check = true;
        check &= !core.godCutScene;
        check &= core._gameState == GameState.GAME_PLAYING
            || core._gameState == GameState.GAME_DESTROYING_BLOCK
            || core._gameState == GameState.GAME_SELECTING_SKILL
            || core._gameState == GameState.GAME_SELECT_BLOCK
            || core._gameState == GameState.GAME_SWAP_BLOCK
            ;
        // Hiding through alpha rather than deactivating keeps Update running, so the marker keeps
        // following the pet.
        widget.alpha = check ? 1 : 0;
        transform.position = pet.transform.position;
        // Shifts the marker 50 units along local -z after it is snapped to the pet.
        transform.localPosition += new Vector3(0, 0, -50);
    }

    public bool Toggle() {
        bool turnOn = !gameObject.activeInHierarchy;
        if (turnOn) {
            // On returns false when core or pet is missing, so Toggle can report that the marker
            // stayed hidden.
            turnOn = On();
        } else {
            turnOn = Off();
        }
        return turnOn;
    }

    public bool On() {
        if (core != null && pet != null) {
            gameObject.SetActive(true);
            // The order number is shown only when Config.battleMultiTargeting is set.
            uiOrder.gameObject.SetActive(Config.battleMultiTargeting);
            int layer = LayerMask.NameToLayer("UI");
            gameObject.layer = layer;
            NGUITools.SetChildLayer(transform, layer);
            return true;
        }
        return false;
    }

    public bool Off() {
        gameObject.SetActive(false);
        return false;
    }

    public void SetOrder(int i) {
        order = i;
        uiOrder.text = (i + 1).ToString();
    }
}
