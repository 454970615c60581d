/*
 * Remembers the MD5 of the latest serialised JSON for each key that keyFn derives. Contains then
 * tells whether a node with identical content was added and has not since been replaced.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;

public class JSONNodeHash {
	private HashSet<string> localSet = new HashSet<string>();
	private Dictionary<string,string> localDic = new Dictionary<string, string>();
	private Func<JSONNode, string> keyFn;
	private MD5 encoder = MD5.Create();

	public JSONNodeHash(Func<JSONNode, string> keyFn) {
		this.keyFn = keyFn;
	}

	public void Add(JSONNode value) {
		var key = this.keyFn (value);
		// A new node under an existing key drops the old hash first. If two keys held identical
		// content, this removes the shared hash for both.
		if (this.localDic.ContainsKey (key)) {
			this.localSet.Remove (this.localDic [key]);
			this.localDic.Remove (key);
		}

		var hashCode = this.GetHashOf (value);
		localSet.Add (hashCode);
		localDic.Add (key, hashCode);
	}

	public bool Contains(JSONNode value) {
		var hashCode = this.GetHashOf (value);
		return localSet.Contains (hashCode);
	}

	public String GetHashOf(JSONNode value) {
		byte[] bytes = encoder.ComputeHash(Encoding.UTF8.GetBytes(value.ToString()));
		return Convert.ToBase64String(bytes);
	}

}
