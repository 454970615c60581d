/*
 * Holds one welfare event's JSON setting, reward setting and record, and derives a time-slot list
 * and a trigger flag from the setting. Assigning setting clears both derived values before
 * reparsing, so reassigning is the way to refresh them. InTime then answers from whatever slots
 * the last assignment produced.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using UniRx;
public class WelfareEventData{
    public ReactiveProperty<int> recordVersion = new ReactiveProperty<int>(0);
    public string eventId = string.Empty;
    private JSONNode _setting;
    public List<PlayerData.Timeslot> timeslot = new List<PlayerData.Timeslot>();
    public JSONNode setting { 
        get {
            return _setting;
        } 
        set{
            _setting = value;
            timeslot = new List<PlayerData.Timeslot>();
            needTrigger = false;
            if( _setting != null ){
                JSONData type = null;
                try{
                    type = new JSONData(_setting["timeslot_type"].Value);
                }catch{}
                // needTrigger is true only when the timeslot_type text equals "4".
                needTrigger = type.Value.Equals("4");
                try{
                    JSONArray arySetting = _setting["timeslot_detail"].AsArray;
                    if(arySetting != null && arySetting.Count > 0){
                        foreach(JSONNode t in arySetting){
                            // Each detail entry is given a "type" key copied from timeslot_type
                            // before the array is handed on.
                            t["type"] = type;
                        }
                        // One Timeslot is built from the whole timeslot_detail array, so this list
                        // holds at most one entry.
                        timeslot.Add(new PlayerData.Timeslot(_setting["timeslot_detail"]));
                    }      
                }catch{}
            }            
        }
    }
    public JSONNode rewardSetting;
    public JSONNode record;
    public bool needTrigger = false;
    public string banner{
        get{
            if(setting != null)
                return setting["main_image"].Value;
            return string.Empty;
        }
    }
    public string catalog{
        get{
            if(setting != null)
                return setting["banner_image"].Value;
            return string.Empty;
        }
    }
    public bool InTime()
    {
        if (timeslot.Count > 0)
        {
            foreach (PlayerData.Timeslot p in timeslot)
            {
                if (p.inTime())
                    return true;
            }
            return false;
        }else{
            // An event with no time slots counts as in time.
            return true;
        }
    }
}
