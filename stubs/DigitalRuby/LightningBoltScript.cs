// Stand-in for the ThunderAndLightning asset's lightning bolt effect: keeps the bolt's ends; draws nothing.
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
	public class LightningBoltScript : MonoBehaviour
	{
		public Vector3 StartPosition;
		public GameObject EndObject;
		public Transform MiddlePointTransform;
		public float Secs;
	}
}
