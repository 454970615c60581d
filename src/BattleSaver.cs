/*
 * Provides fresh empty Newtonsoft JSON objects and arrays; each property read parses a new
 * instance, so none is shared.
 */
using GameEngine_Pet;
using Newtonsoft.Json;
using SimpleJSON;
using UnityEngine;

public class BattleSaver
{
	public BattleSaver()
	{
	}
	
	private static Newtonsoft.Json.Linq.JObject EmptyObject {
		get {
			return Newtonsoft.Json.Linq.JObject.Parse ("{}");
		}
	}
	
	private static Newtonsoft.Json.Linq.JArray EmptyArray {
		get {
			return Newtonsoft.Json.Linq.JArray.Parse ("[]");
		}
	}
	
	public static void Save(CoreGameSystem game)
	{
	}
}
