/*
 * Selectable tab in the server list: Setup labels it by its index and stores a callback, SetStatus
 * swaps its sprite between on and off, and OnTap plays a sound and reports the index.
 */
using System;
using UnityEngine;

public class ServerTag : MonoBehaviour
{
		#region Public Variables
		public UILabel 			nameLabel;
		public UIButton 		button;
		public UISprite 		buttonSprite;
		#endregion

		#region Private Variables
		private Action<int> 	_callBack;
		private const string 	statusOn = "TeamButton";
		private const string 	statusOff = "TeamButton_Off";
		private int 			tagId;
		private bool 			_isSelect = false;
		#endregion

		#region Public Method
		public bool isSelect
		{
				get{ return _isSelect; }
		}
		public void Setup(int id, Action<int> callBack)
		{
				tagId = id;
			// This count is overwritten in the default case and unused in the other two.
			int max = ServerSettingManager.Instance.dict_AllAPIServer.Count;
				switch(tagId)
				{
				default:
					// Index n labels the range of ten from 10*(n-2)+1 to 10*(n-1), e.g. 2 gives
					// "S01-10" and 3 gives "S11-20".
					int min = 1+10*(tagId-2);
					max = 10*(tagId-1);
					nameLabel.text = "S"+min.ToString("D2")+"-"+max;
						break;
				case 0:
						nameLabel.text = Localization.Get("recommendServer");
						break;
				case 1:
						nameLabel.text = Localization.Get("myServer");
						break;
				}
				_callBack = callBack;
		}

		public void SetStatus(bool isSelect)
		{
				// Unchanged state returns early, so a new tag asked for false keeps its prefab
				// sprite.
				if(_isSelect == isSelect)
						return;
				_isSelect = isSelect;
				button.normalSprite = (!isSelect)?statusOff:statusOn;
				buttonSprite.spriteName = button.normalSprite;
		}

		public void OnTap()
		{
			SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);
				if(_callBack != null)
						_callBack(tagId);
		}
		#endregion
}
