// Stand-in for the Unity engine: GameObject, the scene object that holds components and a place in the hierarchy
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		// Every live GameObject, in creation order (for Find and FindObjectOfType).
		internal static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		internal bool asset;
		bool selfActive = true;
		Transform ownTransform;

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws for a tag that is not defined
		/// in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here, while Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			all.Add(this);
			ownTransform = new Transform();
			AttachComponent(ownTransform);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return ownTransform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				Transform t = ownTransform;
				for (; t.parent != null; t = t.parent)
					if (!t.gameObject.selfActive || t.gameObject.asset) return false;
				return t.gameObject.selfActive && !t.gameObject.asset && !destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (selfActive == value || destroyed) return;
			bool wasActive = activeInHierarchy;
			selfActive = value;
			bool nowActive = activeInHierarchy;
			if (wasActive == nowActive) return;
			if (nowActive) Lifecycle.Activate(this);
			else Lifecycle.Deactivate(this);
		}

		// A prefab (loaded, or held by a field under a scene object) or a part of one: never active, its copies are.
		internal bool IsAsset
		{
			get
			{
				for (Transform t = ownTransform; t != null; t = t.parent)
					if (t.gameObject.asset) return true;
				return false;
			}
		}

		internal void SetActiveSilently(bool value) { selfActive = value; }

		// AddComponent<RectTransform> makes a new object's Transform a RectTransform, as Unity does for
		// a UI object (its place, before any child joins it, moves to the new one).
		internal RectTransform UseRectTransform()
		{
			if (ownTransform is RectTransform rect) return rect;
			rect = new RectTransform { localPosition = ownTransform.localPosition, localRotation = ownTransform.localRotation, localScale = ownTransform.localScale };
			components[components.IndexOf(ownTransform)] = rect;
			rect.owner = this;
			Transform parent = ownTransform.parent;
			ownTransform.SetParent(null, false);
			ownTransform = rect;
			rect.SetParent(parent, false);
			return rect;
		}

		internal void AttachComponent(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.Add(this, componentType, 0);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		// Depth first, this object first, as Unity orders them.
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found.ToArray();
		}

		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found)
		{
			if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
			found.AddRange(go.GetComponents(type));
			foreach (Transform child in go.ownTransform.children.ToArray())
				Collect(child.gameObject, type, includeInactive, found);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = ownTransform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = Broadcast(this, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		static bool Broadcast(GameObject go, string methodName, object parameter)
		{
			if (!go.activeInHierarchy) return false;
			bool received = Messages.Send(go, methodName, parameter);
			foreach (Transform child in go.ownTransform.children.ToArray())
				received |= Broadcast(child.gameObject, methodName, parameter);
			return received;
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string path = name.TrimStart('/');
			bool rooted = name.StartsWith("/");
			string[] parts = path.Split('/');
			foreach (GameObject go in all.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || go.name != parts[0]) continue;
				if (rooted && go.ownTransform.parent != null) continue;
				if (parts.Length == 1) return go;
				Transform found = go.ownTransform.Find(string.Join("/", parts, 1, parts.Length - 1));
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			Lifecycle.DestroyGameObject(this);
		}
	}
}
