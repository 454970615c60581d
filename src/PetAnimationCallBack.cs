/*
 * Splits animation event strings into a type and an optional damage factor and forwards them to
 * one subscriber.
 */
using UnityEngine;

public class PetAnimationCallBack : MonoBehaviour
{
    public delegate void OnReceviedAnimation(string animationType,float damageFactore); 
    public OnReceviedAnimation onReceviedAnimation = null ;
	
	/// <summary>
	/// Does nothing when no handler is set. "Hit,1.5" forwards ("Hit", 1.5), while "Hit" alone
	/// forwards factor 1. The invariant culture keeps "1.5" from being misread under locales that
	/// use a comma as the decimal separator.
	/// </summary>
	public void OnPetAnimationCallBack(string animationParamter)
	{
        if (onReceviedAnimation != null)
        {
            string[] array = animationParamter.Split(','); 

            float damageFactor = 1 ;// default
            //damage factore 
            if (array.Length > 1)
            {
                damageFactor = float.Parse(array[1], System.Globalization.CultureInfo.InvariantCulture);
            }
            onReceviedAnimation(array[0], damageFactor); 
        }

	}
}
