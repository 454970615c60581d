/*
 * Loads a pet prefab from its asset bundle in a coroutine, parents it under container, and adds
 * PetPanel and Pet components. It then sets up the Spine skeleton with a skin and a looping Idle
 * track. Spine events afterwards play sounds or return the pet to Idle after end events. Tapping
 * the container plays the next EAnimationKey animation while the pet is idle. The running
 * coroutine is stored so that OnDestroy can stop it on the host that started it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;

public class PetAnimationBox : MonoBehaviour
{
    public delegate void OnAnimaitonLoadedDelegate(GameObject value);
    public OnAnimaitonLoadedDelegate OnLoadedCallback;

    // general
    public const string CONTAINER_PREFAB_PATH = "Prefabs/Common/AnimationContainer";
    private const int PET_ANIMATION_WIDGET_SIZE = 150;
    private const string CONTAINER_NAME = "petAniContainer";

    //private coroutine variables
    private IEnumerator _createPetPanelInBackground;

    [SerializeField]
    protected UIWidget container;

    public enum EAnimationKey
    {

        Attack = 0,
        MAX = 1
    }

    //animation variables
    public Pet PetSpine;
    public EAnimationKey _currentKey = EAnimationKey.Attack;

    public void LoadAnimation(string petID, bool activateOnComplete)
    {
        _createPetPanelInBackground = createPetPanelInBackground(petID, activateOnComplete);

        // Hosting the coroutine on MainSceneController keeps it from stopping when this object is
        // deactivated.
        if (MainSceneController.Instance != null)
            MainSceneController.Instance.StartCoroutine(_createPetPanelInBackground);
        else
            StartCoroutine(_createPetPanelInBackground);
    }

    /// <summary>
    /// LoadAnimation leaves starLevel at -1, which selects the unsuffixed skin below.
    /// </summary>
    protected virtual IEnumerator createPetPanelInBackground(string petID, bool activateOnComplete, int starLevel = -1)
    {
        var pet_id = petID;
        var bundle = AssetsManager.LoadPetBundleWithSkeletonId(pet_id);
        if (bundle != null)
        {
            // For pet id "A01" this loads "peta01.prefab". A null bundle skips everything and only
            // clears the stored coroutine.
            string assetName = "pet" + pet_id.ToLower() + ".prefab";

            AssetBundleRequest request = bundle.LoadAssetAsync(assetName, typeof(GameObject));
            yield return request;
            var petPrefabGameObject = (GameObject)Instantiate(request.asset);
            petPrefabGameObject.transform.parent = container.gameObject.transform;
            petPrefabGameObject.transform.localPosition = Vector3.zero;
            petPrefabGameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            petPrefabGameObject.SetActive(true);
            ////get Pet Panel
            var petPanel = petPrefabGameObject.AddComponent<PetPanel>();

            ////get Pet Body
            petPanel._petObject = petPrefabGameObject.transform.Find("PetBody").gameObject;

            ////get Pet MeshRenderer
            var PetBodygo = petPanel._petObject.AddComponent<Pet>();
            // Pet sits on petPanel._petObject itself, so these two lines turn that object off and
            // on again, making Unity call OnDisable and then OnEnable on its components.
            PetBodygo.gameObject.SetActive(false);
            petPanel._petObject.SetActive(true);


            Utility.ResetSpineShader(PetBodygo.gameObject, "Spine/Skeleton");


            ////get Skeleton Animation
            Transform petAniTransform = petPanel._petObject.transform.Find("SkeletonAnimation");


            if (petAniTransform != null)
            {
                //set in Spine
                var petSpineAni = petAniTransform.GetComponent<SkeletonAnimation>();
                // The skin is "Pet" plus the id, with "_" and the star level added when starLevel
                // is not -1: A01 at star 3 gives PetA01_3, and at -1 it gives PetA01.
                petSpineAni.Skeleton.SetSkin("Pet" + pet_id + (starLevel != -1 ? "_" + starLevel : string.Empty));
                PetBodygo.SkeletonAnim = petSpineAni;

                petSpineAni.state.AddAnimation(0, "Idle", true, 0);
                petSpineAni.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;

                PetSpine = PetBodygo;
                PetSpine.IsPreviewMode = true;

                // Routes the skeleton's animation events to Event for sounds and returns to Idle.
                PetSpine.SkeletonAnim.state.Event += Event;
                // For the id "Null" the container's click handlers are cleared, so tapping it
                // starts no animation.
                if (petID.Equals("Null"))
                {
                    UIEventTrigger UIEvent = container.GetComponent<UIEventTrigger>();
                    UIEvent.onClick.Clear();
                }
            }
            petPanel.setIsPlayer(true);

            // Deactivation and the callback happen only after a successful bundle load; the
            // callback receives this box's GameObject, not the instantiated prefab.
            if (activateOnComplete == false)
            {
                gameObject.SetActive(false);
            }
            if (OnLoadedCallback != null)
                OnLoadedCallback(gameObject);
        }

        // A null handle tells OnDestroy that no coroutine is left to stop.
        _createPetPanelInBackground = null;
    }

    private void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        var eventName = e.Data.Name;

        // Names are matched by substring, so any event containing Walk or Idle stops here before
        // the sound and end checks.
        if (eventName.Contains("Walk") || eventName.Contains("Idle"))
        {
        }
        else if (eventName == "PlaySound")
        {
            SoundManger.PlaySound(e.String);
        }
        else if (PetAnimationEvent.IsEndEvent(eventName))
        {
            PetSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
        }
    }

    public void OnAniContainerClicked()
    {
        // A new animation starts only from Idle, so taps during an attack are ignored. The enum
        // name is the animation name, and because Attack is the only key before MAX, the key
        // always wraps back to Attack. PetSpine must already be loaded.
        if (PetSpine.SkeletonAnim.AnimationName.Equals("Idle"))
        {
            PetSpine.SkeletonAnim.state.SetAnimation(0, this._currentKey.ToString(), false);
            _currentKey++;
            if (_currentKey == EAnimationKey.MAX)
            {
                _currentKey = EAnimationKey.Attack;
            }
        }
    }

    void OnDestroy()
    {
        // The else pairs with the inner if, so the stop goes to the same host choice LoadAnimation
        // made.
        if (_createPetPanelInBackground != null)
            if (MainSceneController.Instance != null)
                MainSceneController.Instance.StopCoroutine(_createPetPanelInBackground);
            else
                StopCoroutine(_createPetPanelInBackground);
    }
}
