// Stand-in for the Unity engine (UnityEngine): behaviours, their lifecycle messages called by name,
// coroutines and the frame loop. EngineLoop.RunFrame is this stand-in's own addition: the call
// that runs one frame, which Unity does itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				enabledFlag = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && mb.awoken && gameObject.activeInHierarchy)
				{
					mb.SetEnabledState(value);
				}
			}
		}
	}

	public sealed class Coroutine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		internal object waitFor;

		internal bool done;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		internal float until = -1f;

		public WaitForSeconds(float _seconds)
		{
			seconds = _seconds;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		internal bool started;

		internal bool isEnabledNow;

		private readonly List<Coroutine> coroutines = new List<Coroutine>();

		internal void Call(string _message, params object[] _args)
		{
			Type[] types = _args.Select(a => a.GetType()).ToArray();
			MethodInfo m = null;
			for (Type t = GetType(); t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethod(_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
			}
			if (m != null)
			{
				try
				{
					m.Invoke(this, _args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Call("Awake");
			}
			if (enabled && !isEnabledNow && gameObject.activeInHierarchy)
			{
				SetEnabledState(true);
			}
		}

		internal void SetEnabledState(bool _on)
		{
			if (isEnabledNow == _on)
			{
				return;
			}
			isEnabledNow = _on;
			if (_on)
			{
				Call("OnEnable");
			}
			else
			{
				Call("OnDisable");
				// Disabling the behaviour drops its coroutines here, whether enabled was set to
				// false or the game object went inactive; in Unity, setting enabled to false
				// leaves coroutines running, and only deactivating the game object or destroying
				// the behaviour stops them.
				coroutines.Clear();
			}
		}

		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			Coroutine c = new Coroutine();
			c.stack.Push(_routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		public void StopCoroutine(Coroutine _routine)
		{
			if (_routine != null)
			{
				_routine.done = true;
				coroutines.Remove(_routine);
			}
		}

		internal void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (!c.done && coroutines.Contains(c) && Ready(c))
				{
					Step(c);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		private static bool Ready(Coroutine _c)
		{
			WaitForSeconds wait = _c.waitFor as WaitForSeconds;
			if (wait != null)
			{
				return Time.time >= wait.until;
			}
			Coroutine inner = _c.waitFor as Coroutine;
			// Anything else, WaitForEndOfFrame included, resumes in the next frame's coroutine
			// pass here, unlike Unity, which resumes WaitForEndOfFrame at the end of the same
			// frame.
			return inner == null || inner.done;
		}

		private void Step(Coroutine _c)
		{
			while (_c.stack.Count > 0)
			{
				IEnumerator top = _c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					_c.done = true;
					return;
				}
				if (!more)
				{
					_c.stack.Pop();
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					_c.stack.Push(nested);
					continue;
				}
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					wait.until = Time.time + wait.seconds;
				}
				_c.waitFor = current;
				return;
			}
			_c.done = true;
		}
	}

	/// <summary>The engine's frame loop; RunFrame is what the engine does once per frame.</summary>
	public static class EngineLoop
	{
		private static List<MonoBehaviour> Live()
		{
			return GameObject.all.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => m.isEnabledNow).ToList();
		}

		public static void RunFrame()
		{
			// The clock here moves by a fixed deltaTime whatever timeScale is, unlike Unity, where
			// Time.time advances by the scaled frame time.
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour m in Live().Where(m => !m.started))
			{
				m.started = true;
				m.Call("Start");
			}
			Each("Update");
			foreach (MonoBehaviour m in Live())
			{
				m.RunCoroutines();
			}
			// The animation update: an animator's IK pass calls OnAnimatorIK beside it.
			foreach (MonoBehaviour m in Live().Where(m => m.GetComponent<Animator>() != null && m.GetComponent<Animator>().enabled))
			{
				m.Call("OnAnimatorIK", 0);
			}
			Each("LateUpdate");
			Each("OnGUI");
			foreach (Object o in Object.pendingDestroy.ToList())
			{
				Object.DestroyNow(o);
			}
			Object.pendingDestroy.Clear();
		}

		private static void Each(string _message)
		{
			foreach (MonoBehaviour m in Live())
			{
				if (m.isEnabledNow && !m.destroyed)
				{
					m.Call(_message);
				}
			}
		}

		/// <summary>Destroys every object of the scene and sets the clock back, as loading a new scene does.</summary>
		public static void ResetScene()
		{
			foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null).ToList())
			{
				Object.DestroyNow(go);
			}
			Object.pendingDestroy.Clear();
			GameObject.all.Clear();
			Time.time = 0f;
		}
	}

	public static class Time
	{
		/// <summary>
		/// A fixed step in this stub, unlike Unity, where deltaTime is the measured length of the
		/// last frame.
		/// </summary>
		public static float deltaTime = 1f / 30f;

		public static float time;

		public static float timeScale = 1f;

	}
}
