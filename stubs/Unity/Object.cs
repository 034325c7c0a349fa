/*
 * Part of the Unity stand-in: Object (with Unity's "destroyed equals null"), GameObject,
 * Component, Behaviour, MonoBehaviour with its coroutines, Transform and RectTransform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return this == (o as Object); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public static implicit operator bool(Object o) { return o != null; }

		/// <summary>
		/// Destruction happens at once here: the tree is torn down and OnDestroy runs inside this
		/// call. Unity instead destroys at the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.DestroyTree();
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				c.gameObject.components.Remove(c);
				c.Destroyed();
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.ownScene = Engine.DONT_DESTROY;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c)) return c;
				}
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>
		/// Position and rotation are ignored here, unlike Unity, which places the clone at them.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Engine.Instantiate(original as GameObject) as T;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal string ownScene;
		internal Func<GameObject> factory;
		bool active = true;
		readonly Transform rect;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool live)
		{
			this.name = name;
			// Every GameObject gets a RectTransform here, unlike Unity, where only UI objects have
			// one and the rest a plain Transform.
			rect = new RectTransform();
			rect.go = this;
			components.Add(rect);
			if (!live) return;
			ownScene = Engine.CurrentScene;
			Engine.objects.Add(this);
		}

		public Transform transform { get { return rect; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && (rect.parent == null || rect.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>The scene the object belongs to: its root's.</summary>
		public string scene
		{
			get { return rect.parent == null ? ownScene : rect.parent.gameObject.scene; }
		}

		/// <summary>
		/// Only a change to active in the hierarchy is reported; deactivating calls nothing here,
		/// unlike Unity, which sends OnDisable.
		/// </summary>
		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Engine.Activated(this);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T) return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			// Inactive children are searched here, unlike Unity, whose GetComponentInChildren
			// without an argument skips them.
			T[] all = GetComponentsInChildren<T>(true);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (c is T) list.Add((T)(object)c);
			}
			foreach (Transform child in rect.children.ToArray()) child.gameObject.Collect(list, includeInactive);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) Engine.Added(mb);
			return c;
		}

		internal void DestroyTree()
		{
			if (destroyed) return;
			foreach (Transform child in rect.children.ToArray()) child.gameObject.DestroyTree();
			foreach (Component c in components.ToArray()) c.Destroyed();
			destroyed = true;
			if (rect.parent != null) rect.parent.children.Remove(rect);
			Engine.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }

		internal virtual void Destroyed()
		{
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Routine> routines = new List<Routine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Routine r = new Routine();
			r.stack.Push(routine);
			r.Step(true);
			if (!r.done) routines.Add(r);
			return new Coroutine(r);
		}

		internal void RunRoutines()
		{
			foreach (Routine r in routines.ToArray())
			{
				r.Step(false);
				if (r.done) routines.Remove(r);
			}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}

		internal override void Destroyed()
		{
			if (destroyed) return;
			if (awoken) Engine.Call(this, "OnDestroy");
			routines.Clear();
			destroyed = true;
		}
	}

	public class Transform : Component
	{
		internal Transform parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>
		/// worldPositionStays is ignored and localPosition is left unchanged, unlike Unity, which
		/// by default adjusts the local position to keep the world one.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (parent != null) parent.children.Remove(this);
			parent = p;
			if (p != null) p.children.Add(this);
		}

		public void SetParent(Transform p) { SetParent(p, true); }
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
