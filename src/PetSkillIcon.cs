using UnityEngine;
using SimpleJSON;

public class PetSkillIcon : MonoBehaviour {

	[SerializeField]
	protected UI2DSprite				m_SkillIconSprite;
	[SerializeField]
	protected UILabel					m_SkillLvl;

	// Use this for initialization
	void Awake () {}

	// Use this for initialization
	void Start () {}
	
	// Update is called once per frame
	void Update(){}

	/// <summary>
	/// A negative depth keeps the sprite's current depth; only zero or above overrides it.
	/// </summary>
	public void SetupIcon(string iconId, int level, int depth = -1)
	{
		if(depth >= 0)
		{
			m_SkillIconSprite.depth = depth;
		}
		m_SkillIconSprite.sprite2D = AssetsManager.CreateSkillIconSpriteWithIconId(iconId);
		m_SkillLvl.text = "Lv "+level;
	}
}
