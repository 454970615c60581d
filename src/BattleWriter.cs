/*
 * Base for all battle writers. Each holds a JSON object root, fills it through the filtering
 * indexer in an overridden Write, and rebuilds it in Reset, which the constructor calls before any
 * subclass constructor body runs. The GetJSON overloads turn lists of writers, strings, ints or
 * floats into JSON arrays.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public abstract class BattleWriter
{
	protected JSONNode root;
	
	public BattleWriter()
	{
		this.Reset();
	}

	public JSONNode this[ string index ]
	{
		get
		{ 
			return this.root[ index ];
		}
		set
		{
			// null-object for JSONData is wrong !
			if ( value != null )
			{
				// Leaf values are always stored. Arrays and objects are stored only if they have
				// children, so empty lists never create keys.
				if ( value is JSONData || value.Count > 0 )
					this.root[ index ] = value;
			}
		}
	}

	public virtual void Reset()
	{
		this.root = JSONNode.Parse("{}");
	}
	public virtual JSONNode Write()
	{
		return this.root;
	}
	
	static public JSONArray GetJSON<T>( IEnumerable<T> list ) where T : BattleWriter
	{
		var data = new JSONArray();
		foreach( T w in list )
			data.Add( w.Write() );
		
		return data;
	}
	
	static public JSONArray GetJSON( List<string> list )
	{
		var data = new JSONArray();
		foreach( string s in list )
			data.Add( new JSONData( s ) );
		
		return data;
	}
	
	static public JSONArray GetJSON( List<int> list )
	{
		var data = new JSONArray();
		foreach( int i in list )
			data.Add( new JSONData( i ) );
		
		return data;
	}
	
	static public JSONArray GetJSON( List<float> list )
	{
		var data = new JSONArray();
		foreach( float i in list )
			data.Add( new JSONData( i ) );
		
		return data;
	}
}
