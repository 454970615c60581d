/*
 * Holds a pinch flag, a list of pinch callbacks and a static current reference; Start and Update
 * are empty, so nothing here raises onPinch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleVel.NGUI_Editor.Interaction
{
	[ExecuteInEditMode]
	[AddComponentMenu("Symenia/Interaction/Symenia Event Trigger")]
	public class SymeniaGesture : MonoBehaviour
	{
		public bool pinchZoomFlag = false;

		public List<EventDelegate> onPinch = new List<EventDelegate>();

		public static SymeniaGesture current;

		void Start () 
		{
		}
		
		void Update () 
		{
		}
	}
}
