/*
 * Lets the player edit a list of preset chat messages. When the page loads, it builds one edit
 * cell per template. Each cell reads its text from ChatSystemConfig and writes it back when the
 * input changes. Template IDs run from 0 to the localized count minus one, so creation order fixes
 * each cell's slot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatTemplateEditCell : MonoBehaviour
{
	public UIInput inputField;
	public bool isLastCell;
	private int tenplateID;
	private const int stringLimited = 36;
	
	public int TenplateID{
		get {return tenplateID;}
	}

	public void setTemplateID(int tenplateID)
	{
		this.tenplateID = tenplateID;
		inputField.value = ChatSystemConfig.loadTemplateString(tenplateID, ChatTemplateDisplayController.TemplateMode.PresetMsg);
	}

	/// <summary>
	/// Runs the typed text through Config.MessageRule with the 36 limit. It then saves and plays
	/// the change sound only when the result differs from the stored string, so re-entering the
	/// same text writes nothing.
	/// </summary>
	public void onInputChanged(UIInput sender)
	{
		string oldstr = ChatSystemConfig.loadTemplateString(tenplateID,ChatTemplateDisplayController.TemplateMode.PresetMsg);
		inputField.value = Config.MessageRule(inputField.value, stringLimited);
		string newstr = inputField.value;
		if(!newstr.Equals(oldstr))
		{
			SoundManger.PlaySound(global::SoundManger.SoundEffectType.btn_valueChange);
			ChatSystemConfig.saveTemplateString(tenplateID,inputField.value);
		}
	}

	public void cellClicked()
	{
		inputField.isSelected = true;
	}
}

public class ChatTemplatePage : PageControllerBase
{
	[SerializeField] private List<ChatTemplateEditCell> cellList;
	[SerializeField] private GameObject cellPerfab;
	[SerializeField] private UIScrollView _scrollView;
	[SerializeField] private UIGrid _grid;

	public override void pageSignature()
	{
		signature = PageSignature.ChatTamplatePage;
	}

	public override void Start()
	{
		title = Localization.Get("ChatTemplateSettingTitle");
	}

	protected override IEnumerator loading ()
	{
		// The count comes from a localized string, and int.Parse throws if that string is not a
		// plain integer.
		int count = int.Parse(Localization.Get("chat_template_count"));

		for(int i = 0; i < count; i++)
		{
			GameObject obj = UnityEngine.Object.Instantiate(cellPerfab) as GameObject;
			ChatTemplateEditCell cell = obj.GetComponent<ChatTemplateEditCell>();

			if(cell != null)
			{
				cell.transform.parent = _grid.transform;
				cell.transform.localScale = Vector3.one;
				cell.setTemplateID(i);
				// D2 pads the index to two digits, so cell 3 is named "TemplateCell 03".
				cell.name = "TemplateCell "+i.ToString("D2");
				cell.inputField.defaultText = Localization.Get("chat_tips_edit");
				cellList.Add(cell);
			}
		}

		Extensions.Last<ChatTemplateEditCell>(cellList, null).isLastCell = true;
		_grid.Reposition();
		yield return new WaitForEndOfFrame ();
		_scrollView.ResetPosition();
		yield return new WaitForEndOfFrame ();
	}
}
