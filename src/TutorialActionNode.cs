/*
 * Empty component: Start and Update are declared but run no code.
 */
using UnityEngine;

public class TutorialActionNode : MonoBehaviour
{	
    void Start()
    {
	
    }

    void Update()
    {
	
    }
}
