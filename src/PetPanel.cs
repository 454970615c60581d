/*
 * Sets up the battle view around a pet body. It finds the child object "PetBody" and reads its Pet
 * component each time it is needed. setIsPlayer attaches a buff icon container and, for enemies,
 * an HP bar with turn labels, and it hides that bar in PvP battles. setStandByPostion moves the
 * body and places the HP bar and buff icons above its sprite. For enemies, setIsPlayer(false) must
 * run before setStandByPostion, because setStandByPostion uses _hpBarObject, which setIsPlayer
 * creates. Each method looks up "PetBody" again if _petObject is still unset, so the call order
 * with Start does not matter.
 */
using UnityEngine;
using System.Reflection;
using Newtonsoft.Json;

public class PetPanel : MonoBehaviour 
{
	public GameObject 	_petObject;
    public GameObject   _hpBarObject;

    public GameObject   _turnsObject;
    public GameObject _skillTurnsObject;

    public string petId = string.Empty;
	public bool isPlayer = true ;
	void Start () 
	{
		if(_petObject==null)
		{
			_petObject = this.gameObject.transform.Find("PetBody").gameObject;
		}
	}

	/// <summary>
	/// Loads prefabs from Resources and parents them under the pet, so each call adds another buff
	/// container and, for an enemy, another HP bar. The Pet's references are pointed at the newest
	/// ones.
	/// </summary>
	public void setIsPlayer(bool isPlayer)
	{
		this.isPlayer = isPlayer ;

		if(_petObject==null)
		{
			_petObject = this.gameObject.transform.Find("PetBody").gameObject;
		}

		Pet petObj = PetObj ;

		if(petObj)
		{
			// setup buff icon container
			GameObject buffIconObject = GameObject.Instantiate(Resources.Load("Prefabs/Pets/BuffIconContainer") as GameObject) as GameObject ;
			buffIconObject.transform.parent  = (petObj.gameObject).transform;
            buffIconObject.transform.localScale = Vector3.one;
            petObj.buffIconWidget = buffIconObject.GetComponent<UIWidget>() ;
			petObj.BuffIconConainer = buffIconObject.GetComponent<UIGrid>() ;
            
			// Only enemies get an HP bar; player pets get just the buff icon container.
			if(!isPlayer) // HP bar for enemy
			{
                _hpBarObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetHP"));
				_hpBarObject.transform.parent = petObj.gameObject.transform;
				_hpBarObject.transform.localScale = new Vector3(-1 , 1, -100);


                BlockType currentType = petObj.GetProperty(false);
				petObj .HPBarObject = _hpBarObject;
				petObj.setupProperty(currentType);


                // Wires the gauge and turn labels into the Pet by child names in the HP prefab, so
                // renaming those children breaks the lookup.
                petObj._hpBarGuage = _hpBarObject.transform.GetComponentInChildren<HP_Animation_bar>();
                _skillTurnsObject = _hpBarObject.transform.Find("SkillTurnSprite").gameObject;
                petObj._skillTurnLabel = _skillTurnsObject.transform.Find("SkillTurn").GetComponent<UILabel>();
                petObj._turnLabel = _hpBarObject.transform.Find("turnLabel").GetComponent<UILabel>();
                _turnsObject = petObj._turnLabel.gameObject;

                // In a PvP battle the enemy HP bar and skill-turn sprite are created but hidden.
                if (GameEngine_Battle.BattleManager.GetCurrentBattle() != null && GameEngine_Battle.BattleManager.GetCurrentBattle().IsPVPBattle)
                {
                    _skillTurnsObject.SetActive(false);
                    _hpBarObject.SetActive(false);
                }

				petObj ._hpBarGuage.setProgress(1.0f , 0.3f);

			}
			 
			
		}
	}


	/// <summary>
	/// Stores the position both on the body and as the Pet's standby position.
	/// </summary>
	public void setStandByPostion(Vector3 postion)
	{
		if(_petObject==null)
		{
			_petObject = this.gameObject.transform.Find("PetBody").gameObject;
		}


		if(_petObject)
		{
			_petObject.transform.localPosition = PetObj._standbyPosition = postion;
		}
	
		
		if(_petObject)
		{
			UISprite petSprite = _petObject.GetComponent<UISprite>() ;

			if(petSprite)
			{
				if(!isPlayer)
				{
					// Puts the bar half the sprite's height plus 10 above the body's origin. A
					// sprite 200 high puts the bar at y = 110, and the enemy's buff icons at 135,
					// which is 25 higher.
					_hpBarObject.transform.localPosition = new Vector3(0,_petObject.GetComponent<UISprite>().height*0.5f+10,-100) ;
				
					if(PetObj.BuffIconConainer != null)
					{
						PetObj.BuffIconConainer.gameObject.transform.localPosition = new Vector3 (_hpBarObject.transform.localPosition.x,
						                                                                         _hpBarObject.transform.localPosition.y+25,
						                                                                         _hpBarObject.transform.localPosition.z) ;

					}
				}
				else if(PetObj!=null && PetObj.BuffIconConainer != null)
				{
                    // Player pets have no HP bar, so their buff icons take the spot the bar would
                    // use.
                    PetObj.BuffIconConainer.gameObject.transform.localPosition = new Vector3(0, _petObject.GetComponent<UISprite>().height * 0.5f + 10, postion.z);
				}
			 }
		}
			
	}

	/// <summary>
	/// Fetches the component on every access instead of caching it, and returns null while no body
	/// object is set.
	/// </summary>
	public Pet PetObj
	{
		get 
		{		
			if(_petObject!=null)
			{
				return _petObject.GetComponent<Pet>() ;
			}else
			{
				return null ;
			}

		}
	}

}
