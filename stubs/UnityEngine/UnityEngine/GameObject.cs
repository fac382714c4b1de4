// Stand-in for the engine's UnityEngine.GameObject: components, active flags, tag, layer and component lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool isPrefab;
		internal bool dontDestroyOnLoad;
		internal bool destroying;

		public GameObject(string name)
		{
			this.name = name;
			isPrefab = EngineLoop.prefabDepth > 0;
			AddComponentRaw(new Transform());
			EngineLoop.gameObjects.Add(this);
		}

		public Transform transform => (Transform)components[0];

		public GameObject gameObject => this;

		/// <summary>
		/// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public string tag { get; set; } = "Untagged";

		public bool activeSelf => m_ActiveSelf;

		public bool activeInHierarchy
		{
			get
			{
				for (GameObject go = this; go != null; go = go.transform.parent?.gameObject)
				{
					if (!go.m_ActiveSelf || go.destroying)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy)
			{
				if (was)
				{
					EngineLoop.DeactivateTree(this);
				}
				else
				{
					EngineLoop.ActivateTree(this);
				}
			}
		}

		public bool CompareTag(string tag)
		{
			// Compares the strings only, so an undefined tag just gives false here; Unity reports
			// an error for a tag not defined in the project.
			return this.tag == tag;
		}

		internal void AddComponentRaw(Component c)
		{
			c.m_GameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				EngineLoop.behaviours.Add(mb);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
				{
					if (t != null && !t.IsInterface && !t.IsAbstract && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			if (c is Transform t2)
			{
				transform.ReplaceWith(t2);
				return t2;
			}
			AddComponentRaw(c);
			if (c is MonoBehaviour mb)
			{
				EngineLoop.Activate(mb);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T t)
				{
					found.Add(t);
				}
			}
			return found.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return components.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					T found = t.gameObject.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			GetComponentsInChildren(includeInactive, found);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			Collect(includeInactive, results);
		}

		void Collect<T>(bool includeInactive, List<T> results)
		{
			if (includeInactive || activeInHierarchy)
			{
				foreach (Component c in components)
				{
					if (c is T t)
					{
						results.Add(t);
					}
				}
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.Collect(includeInactive, results);
			}
		}

		public static GameObject Find(string name)
		{
			// Matches the whole name only; Unity also accepts a path such as parent/child and
			// walks the hierarchy by it.
			return EngineLoop.gameObjects.Find(go => go.name == name && EngineLoop.IsLiveSceneObject(go) && go.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return EngineLoop.gameObjects.Find(go => go.tag == tag && EngineLoop.IsLiveSceneObject(go) && go.activeInHierarchy);
		}
	}
}
