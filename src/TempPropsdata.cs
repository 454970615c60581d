/*
 * Holds a prop's id, block type, name and probability; the two property setters push each new
 * value straight into its label, with a percent sign for the probability, e.g. 12.5 shows "12.5%".
 */
using UnityEngine;

public class TempPropsdata : MonoBehaviour {

	public UILabel lb_probability ;
	public UILabel lb_name ;
	public int id ; 
	protected float _probability;
	public BlockType blockType ;
	protected string _name ; 
	public float Probability 
	{
		get
		{
			return _probability;
		}
		set
		{
			_probability = value;
			lb_probability.text = _probability.ToString()+"%";
		}
	}

	public string MyName 
	{
		get
		{
			return _name;
		}
		set
		{
			_name = value;
			lb_name.text = _name;
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
