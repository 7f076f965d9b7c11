// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and the
// transform hierarchy, with the lookups the game's code makes. Not the engine itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		private string objectName;

		public string name
		{
			get { Component c = this as Component; return c != null && c.gameObject != null ? c.gameObject.name : objectName; }
			set { objectName = value; }
		}

		public static implicit operator bool(Object _o)
		{
			return (object)_o != null && !_o.destroyed;
		}

		/// <summary>
		/// Only a GameObject is copied here: the copy is a new object at the position with fresh,
		/// default-valued components of the same types, but without field values, children, tag or
		/// rotation, and named without the "(Clone)" suffix that Unity adds. Any other object comes
		/// back as itself, whereas Unity returns a clone of it.
		/// </summary>
		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation)
		{
			GameObject original = _original as GameObject;
			if (original == null)
			{
				return _original;
			}
			GameObject copy = new GameObject(original.name);
			copy.transform.position = _position;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				copy.AddComponent(c.GetType());
			}
			return copy;
		}

		internal static readonly List<Object> pendingDestroy = new List<Object>();

		/// <summary>As in Unity, the object goes at the end of the frame.</summary>
		public static void Destroy(Object _obj)
		{
			if (_obj && !pendingDestroy.Contains(_obj))
			{
				pendingDestroy.Add(_obj);
			}
		}

		internal static void DestroyNow(Object _obj)
		{
			if (!_obj)
			{
				return;
			}
			GameObject go = _obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToList())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component c in go.components.ToList())
				{
					DestroyNow(c);
				}
				go.transform.SetParentInternal(null);
				GameObject.all.Remove(go);
				go.destroyed = true;
				return;
			}
			Component comp = _obj as Component;
			if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					if (mb.isEnabledNow)
					{
						mb.SetEnabledState(false);
					}
					if (mb.awoken)
					{
						mb.Call("OnDestroy");
					}
				}
				comp.gameObject.components.Remove(comp);
			}
			_obj.destroyed = true;
		}

		public static Object FindObjectOfType(Type _type)
		{
			return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).FirstOrDefault(c => _type.IsInstanceOfType(c));
		}

		public override string ToString()
		{
			return name;
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();

		private bool active = true;

		public string tag = "Untagged";

		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _name)
		{
			name = _name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			all.Add(this);
		}

		public GameObject gameObject => this;

		public bool activeSelf => active;

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool _value)
		{
			if (active == _value)
			{
				return;
			}
			bool was = activeInHierarchy;
			active = _value;
			if (was != activeInHierarchy)
			{
				transform.HierarchyActiveChanged();
			}
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public Component AddComponent(Type _type)
		{
			Component c = (Component)Activator.CreateInstance(_type);
			c.gameObject = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy)
			{
				mb.Activate();
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		private Transform parentTransform;

		public Vector3 localPosition;

		public Vector3 localEulerAngles;

		public Vector3 localScale = Vector3.one;

		public Quaternion localRotation
		{
			get { return Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, localEulerAngles.z); }
			set { localEulerAngles = value.eulerAngles; }
		}

		public Vector3 position
		{
			// World position here is just the parents' positions added up, ignoring their rotation
			// and scale, which Unity applies.
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public int childCount => children.Count;

		public Transform GetChild(int _index)
		{
			return children[_index];
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				bool was = gameObject.activeInHierarchy;
				SetParentInternal(value);
				if (was != gameObject.activeInHierarchy)
				{
					HierarchyActiveChanged();
				}
			}
		}

		internal void SetParentInternal(Transform _parent)
		{
			parentTransform?.children.Remove(this);
			parentTransform = _parent;
			_parent?.children.Add(this);
		}

		/// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
		public Transform Find(string _name)
		{
			Transform t = this;
			foreach (string part in _name.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in children.ToList())
			{
				foreach (Transform t in child.SelfAndDescendants())
				{
					yield return t;
				}
			}
		}

		internal void HierarchyActiveChanged()
		{
			foreach (Transform t in SelfAndDescendants().ToList())
			{
				foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
				{
					if (t.gameObject.activeInHierarchy)
					{
						mb.Activate();
					}
					else if (mb.isEnabledNow)
					{
						mb.SetEnabledState(false);
					}
				}
			}
		}
	}
}
