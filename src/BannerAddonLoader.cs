/*
 * Builds the visual extra shown on a banner, currently only an animated pet preview. LoadAddon
 * creates a 150 by 150 container widget under the given parent and starts a coroutine that loads
 * the pet's asset bundle, instantiates its prefab inside the container and sets up its Spine
 * skeleton to idle. Animation events from that skeleton come back through Event, which plays
 * sounds and returns the pet to idle after an attack. PetSpine holds the most recently loaded pet,
 * so Event always drives that one.
 */
using UnityEngine;
using System.Collections;

public class BannerAddonLoader : MonoBehaviour
{
		private const int PET_ANIMATION_WIDGET_SIZE = 150;
		protected Pet PetSpine;

		/// <summary>
		/// Returns the empty container at once; the pet appears later when the coroutine finishes.
		/// Types other than PetAnimation yield null, and for PetAnimation data must be a string pet
		/// id.
		/// </summary>
		public GameObject LoadAddon(BannerData.EAddon type, object data, Transform parentTran)
		{
				GameObject go = null;
				switch(type)
				{
				case BannerData.EAddon.PetAnimation:
						go = new GameObject("animationContainer");
						go.AddComponent<UIWidget>();
						go.transform.parent = parentTran;
						go.transform.localPosition = new Vector3(10,10);
						go.transform.localScale = Vector3.one;
						UIWidget widget = go.GetComponent<UIWidget>();
						widget.width = PET_ANIMATION_WIDGET_SIZE;
						widget.height = PET_ANIMATION_WIDGET_SIZE;
						StartCoroutine(createPetPanelInBackground((string)data, widget));
						break;
				}
				return go;
		}

		/// <summary>
		/// If no bundle is found, nothing is added and the container stays empty.
		/// </summary>
		protected virtual IEnumerator createPetPanelInBackground(string petID, UIWidget container, int starLevel = -1)
		{
			string petId = petID;
			AssetBundle bundle = AssetsManager.LoadPetBundleWithSkeletonId(petId);
			if (bundle != null)
			{
				// The asset name is built from the lowercased id, e.g. id "AB1" loads
				// "petab1.prefab".
				string objName = "pet" + petId.ToLower() + ".prefab";
				AssetBundleRequest request = bundle.LoadAssetAsync(objName, typeof(GameObject));
				yield return request;
				
				GameObject panelGo = (GameObject)Instantiate(request.asset);
				panelGo.transform.parent = container.gameObject.transform;
				panelGo.transform.localPosition = Vector3.zero;
				// A negative x scale mirrors the pet horizontally.
				panelGo.transform.localScale = new Vector3(-1f, 1f, 1f);
				panelGo.SetActive(true);

				PetPanel petPanel = panelGo.AddComponent<PetPanel>();
				petPanel._petObject = panelGo.transform.Find("PetBody").gameObject;

				Pet pet = petPanel._petObject.AddComponent<Pet>();
				// The Pet object is deactivated before its body is activated.
				pet.gameObject.SetActive(false);

				petPanel._petObject.SetActive(true);

				Transform t = petPanel._petObject.transform.Find("SkeletonAnimation");
				if (t != null)
				{
					SkeletonAnimation spine = t.GetComponent<SkeletonAnimation>();
					// The skin name appends the star level only when one is given, e.g. id "12"
					// with star 3 gives "Pet12_3", with the default -1 gives "Pet12".
					spine.Skeleton.SetSkin("Pet" + petId + ((starLevel != -1) ? ("_" + starLevel) : string.Empty));

					pet.SkeletonAnim = spine;

					spine.state.AddAnimation(0, "Idle", true, 0f);
					spine.gameObject.GetComponent<MeshRenderer>().sortingOrder = 5;

					PetSpine = pet;
					PetSpine.IsPreviewMode = true;
					PetSpine.SkeletonAnim.state.Event += Event;

					if (petID.Equals("Null"))
					{
							UIEventTrigger trigger = container.GetComponent<UIEventTrigger>();
							trigger.onClick.Clear();
					}     
				}
				petPanel.setIsPlayer(true);
			}
		}

		private void Event(Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			string eventName = e.Data.Name;
			// Events whose names contain "Walk" or "Idle" are ignored entirely.
			if (!eventName.Contains("Walk") && !eventName.Contains("Idle"))
			{
				if(eventName == "PlaySound"){
					SoundManger.PlaySound(e.String);
				}
				
				//attack cool down, return the pet to idle state
				if(eventName == "AttackEnd"){
					PetSpine.SkeletonAnim.state.SetAnimation(0, "Idle", true);
				}
			}
		}
}
