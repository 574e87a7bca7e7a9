/*
 * Abstract base for simulation systems. It holds a runtime index that can be set only once, walks
 * a system and its children as one sequence, and routes scheduling through OnSchedule to the
 * Schedule each subclass provides.
 */
using System.Collections.Generic;
using Quantum.Task;

namespace Quantum;

public abstract class SystemBase
{
	private int? _runtimeIndex;

	private string _scheduleSample;

	private SystemBase _parentSystem;

	/// <summary>
	/// The first assignment sticks, and any later one logs an error and keeps the old value.
	/// Reading before any assignment throws InvalidOperationException from the empty nullable.
	/// </summary>
	public int RuntimeIndex
	{
		get
		{
			return _runtimeIndex.Value;
		}
		set
		{
			if (_runtimeIndex.HasValue)
			{
				Log.Error("Can't change systems runtime index after game has started");
			}
			else
			{
				_runtimeIndex = value;
			}
		}
	}

	public SystemBase ParentSystem => _parentSystem;

	public virtual IEnumerable<SystemBase> ChildSystems => new SystemBase[0];

	/// <summary>
	/// Depth-first, parent before children. For example, A with children B and D, where B has child
	/// C, yields A, B, C, D, and null entries from nested hierarchies are skipped.
	/// </summary>
	public IEnumerable<SystemBase> Hierarchy
	{
		get
		{
			yield return this;
			foreach (SystemBase child in ChildSystems)
			{
				foreach (SystemBase system in child.Hierarchy)
				{
					if (system != null)
					{
						yield return system;
					}
				}
			}
		}
	}

	public virtual bool StartEnabled => true;

	public SystemBase()
	{
		_scheduleSample = GetType().Name + ".Schedule";
	}

	public virtual void OnInit(Frame f)
	{
	}

	public virtual void OnEnabled(Frame f)
	{
	}

	public TaskHandle OnSchedule(Frame f, TaskHandle taskHandle)
	{
		return Schedule(f, taskHandle);
	}

	protected abstract TaskHandle Schedule(Frame f, TaskHandle taskHandle);
}
