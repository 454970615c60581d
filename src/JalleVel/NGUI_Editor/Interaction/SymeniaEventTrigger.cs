/*
 * Adds long-press detection to the NGUI event trigger: OnPress stores the press time, Update fires
 * onLongPress once the hold passes longPressDuration seconds, and release clears the time. Each
 * handler sets UIEventTrigger.current while its delegates run and returns at once if another
 * trigger already holds it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleVel.NGUI_Editor.Interaction
{
	[ExecuteInEditMode]
	[AddComponentMenu("Symenia/Interaction/Symenia Event Trigger")]
	public class SymeniaEventTrigger : UIEventTrigger
	{
		protected bool longPressFlag = false;
		public float longPressDuration = 0.6f;
		/// <summary>
		/// -1 means no press is in progress; otherwise it holds the realtimeSinceStartup value at
		/// the moment of the press.
		/// </summary>
		protected float longPressTimer = -1f;
		public List<EventDelegate> onLongPress = new List<EventDelegate>();
		
		void Start()
		{
		}
		
		void Update()
		{
			//LongPress detection
			if(!longPressFlag && longPressTimer != -1f && (Time.realtimeSinceStartup - longPressTimer) > longPressDuration)
			{
				longPressFlag = true;
				OnLongPress();
			}
		}
		
		/// <summary>
		/// Listening for UI Widget's [OnPress] event
		/// </summary>
		new void OnPress(bool pressed)
		{
			if (UIEventTrigger.current != null) return;
			UIEventTrigger.current = this;
			
			if(pressed)
			{
				EventDelegate.Execute(onPress);
                longPressTimer = Time.realtimeSinceStartup;

			}
			else
			{
                EventDelegate.Execute(onRelease);
                longPressTimer = -1f;

            }
			
			UIEventTrigger.current = null;
		}

		void OnLongPress()
		{
			if(longPressFlag && longPressTimer != -1f)
			{
				if (UIEventTrigger.current != null) return;
                UIEventTrigger.current = this;
                EventDelegate.Execute(onLongPress);
                longPressTimer = -1f;
                longPressFlag = false;
                
                UIEventTrigger.current = null;
            }
		}

        /// <summary>
        /// Listening for UI Widget's [OnClick] event
        /// </summary>
        new void OnClick()
        {
            if (UIEventTrigger.current != null) return;
            UIEventTrigger.current = this;
            EventDelegate.Execute(onClick);
            UIEventTrigger.current = null;
        }
    }
}
