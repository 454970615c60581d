/*
 * Parses a pet's CG settings from JSON. PetCgData builds one PetCgInfo for each value in an object
 * node. PetCgInfo reads its fields only when they are present, so absent keys leave them at
 * default values: null strings, 0 and false.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using SimpleJSON;

public class PetCgData
{

    public List<PetCgInfo> cgInfoList = new List<PetCgInfo>();

    public PetCgData(JSONNode PetCgDataNode)
    {
        JSONArray jaPetCgData = PetCgDataNode.AsArray;
        // Iterates the node's key/value dictionary, so the keys themselves are discarded and only
        // each value becomes an entry.
        foreach (KeyValuePair<string, JSONNode> kvp in PetCgDataNode.JSONDict)
        {
            PetCgInfo cgInfo = new PetCgInfo(kvp.Value);
            cgInfoList.Add(cgInfo);
        }

    }
}


public class PetCgInfo
{
    public string[] conversationArray; 
    public string id;
    public string pet_id;
    public string cg_id;
    public int version;
    public bool isSpine;

    public PetCgInfo(JSONNode PetCgDataNode)
    {
        if (PetCgDataNode["id"] != null)
        {
            id = PetCgDataNode["id"].Value;
        }
        if (PetCgDataNode["pet_id"] != null)
        {
            pet_id = PetCgDataNode["pet_id"].Value;
        }
        if (PetCgDataNode["cg_id"] != null)
        {
            cg_id = PetCgDataNode["cg_id"].Value;
        }
        if (PetCgDataNode["conversation"] != null)
        {
            JSONNode convo = PetCgDataNode["conversation"];
            // The conversation value is a JSON array stored as text, so it is parsed a second time
            // before its elements are read.
            JSONNode node = JSONNode.Parse(convo.Value);
            JSONArray jaconversation = node.AsArray;
            if (jaconversation != null)
            {
                // Sized to the array count so that each line keeps its position. If the text is
                // not an array, conversationArray stays null.
                conversationArray = new string[jaconversation.Count];
                int i = 0;
                foreach (JSONNode jn in jaconversation)
                {
                    conversationArray[i] = jn.Value;
                    i++; 
                }
            }
            
        }
        if (PetCgDataNode["version"] != null)
        {

            version = PetCgDataNode["version"].AsInt;
        }

        if (PetCgDataNode["is_spine"] != null)
        {
            // Only the integer 1 counts as spine; any other value is false.
            isSpine = PetCgDataNode["is_spine"].AsInt == 1;
        }
    }
}
