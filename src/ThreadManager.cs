using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the game's work off the main thread. Single tasks run one after another on one worker
/// thread, each followed by its exit callback, so counters that tasks and callbacks change are
/// never changed by two threads at once. Named threads run on their own thread. Main thread tasks
/// wait for the main thread's next frame, which this behaviour runs.
/// </summary>
public class ThreadManager : MonoBehaviour
{
	public delegate void TaskFunctionDelegate(TaskInfo _taskInfo);

	public delegate void ExitCallbackTask(TaskInfo _taskInfo, Exception _exception);

	public delegate void ThreadFunctionDelegate(ThreadInfo _threadInfo);

	public delegate void ExitCallbackThread(ThreadInfo _threadInfo, Exception _exception);

	public class TaskInfo
	{
		public string name;

		public object parameter;

		internal TaskFunctionDelegate func;

		internal ExitCallbackTask exitCallback;
	}

	public class ThreadInfo
	{
		public string name;

		public object parameter;

		internal readonly ManualResetEvent ended = new ManualResetEvent(false);

		internal Thread thread;

		/// <summary>Waits until the thread's function has returned. On the thread itself there is nothing to wait for.</summary>
		public void WaitForEnd()
		{
			if (Thread.CurrentThread != thread)
			{
				ended.WaitOne();
			}
		}
	}

	public static List<ThreadInfo> ActiveThreads = new List<ThreadInfo>();

	private static readonly Queue<TaskInfo> tasks = new Queue<TaskInfo>();

	private static readonly Queue<TaskInfo> mainThreadTasks = new Queue<TaskInfo>();

	private static Thread worker;

	private static int mainThreadId = -1;

	private static ThreadManager instance;

	public static int QueuedCount
	{
		get
		{
			lock (tasks)
			{
				return tasks.Count;
			}
		}
	}

	private void Awake()
	{
		instance = this;
		mainThreadId = Thread.CurrentThread.ManagedThreadId;
	}

	private void Update()
	{
		while (true)
		{
			TaskInfo task;
			lock (mainThreadTasks)
			{
				if (mainThreadTasks.Count == 0)
				{
					return;
				}
				task = mainThreadTasks.Dequeue();
			}
			try
			{
				task.func(task);
			}
			catch (Exception e)
			{
				Log.Error("Main thread task " + task.name + " failed: " + e);
			}
		}
	}

	public static bool IsMainThread()
	{
		return Thread.CurrentThread.ManagedThreadId == mainThreadId;
	}

	public static void AddSingleTask(TaskFunctionDelegate _func, object _parameter = null, ExitCallbackTask _exitCallback = null, bool _exitCallbackOnMainThread = false, bool _endEvent = true)
	{
		lock (tasks)
		{
			tasks.Enqueue(new TaskInfo { parameter = _parameter, func = _func, exitCallback = _exitCallback });
			if (worker == null)
			{
				worker = new Thread(runTasks) { IsBackground = true, Name = "ThreadManager tasks" };
				worker.Start();
			}
			Monitor.Pulse(tasks);
		}
	}

	private static void runTasks()
	{
		while (true)
		{
			TaskInfo task;
			lock (tasks)
			{
				while (tasks.Count == 0)
				{
					Monitor.Wait(tasks);
				}
				task = tasks.Dequeue();
			}
			Exception exception = null;
			try
			{
				task.func(task);
			}
			catch (Exception e)
			{
				exception = e;
			}
			if (task.exitCallback != null)
			{
				try
				{
					task.exitCallback(task, exception);
				}
				catch (Exception e)
				{
					Log.Error("Task exit callback failed: " + e);
				}
			}
		}
	}

	public static void AddSingleTaskMainThread(string _name, TaskFunctionDelegate _func, object _parameter = null)
	{
		lock (mainThreadTasks)
		{
			mainThreadTasks.Enqueue(new TaskInfo { name = _name, parameter = _parameter, func = _func });
		}
	}

	public static ThreadInfo StartThread(string _name, ThreadFunctionDelegate _func, System.Threading.ThreadPriority _priority, object _parameter = null, ExitCallbackThread _exitCallback = null, bool _useRealThread = true)
	{
		ThreadInfo info = new ThreadInfo { name = _name, parameter = _parameter };
		lock (ActiveThreads)
		{
			ActiveThreads.Add(info);
		}
		Thread thread = new Thread(() =>
		{
			Exception exception = null;
			try
			{
				_func(info);
			}
			catch (Exception e)
			{
				exception = e;
				Log.Error("Thread " + _name + " failed: " + e);
			}
			info.ended.Set();
			lock (ActiveThreads)
			{
				ActiveThreads.Remove(info);
			}
			_exitCallback?.Invoke(info, exception);
		})
		{ IsBackground = true, Name = _name, Priority = _priority };
		info.thread = thread;
		thread.Start();
		return info;
	}

	public static new void StartCoroutine(IEnumerator _e)
	{
		((MonoBehaviour)instance).StartCoroutine(_e);
	}

	/// <summary>Runs a coroutine to its end at once, nested enumerators included.</summary>
	public static void RunCoroutineSync(IEnumerator _e)
	{
		while (_e.MoveNext())
		{
			IEnumerator nested = _e.Current as IEnumerator;
			if (nested != null)
			{
				RunCoroutineSync(nested);
			}
		}
	}
}
