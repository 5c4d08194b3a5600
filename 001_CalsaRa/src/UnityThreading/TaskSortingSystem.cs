namespace UnityThreading
{
	/// <summary>
	/// declares under which condition queued tasks should be reordered
	/// depending on their priority
	/// </summary>
	public enum TaskSortingSystem
	{
		/// <summary>
		/// never sorts the queue. tasks will be executed in FIFO order
		/// </summary>
		NeverReorder,
		
		/// <summary>
		/// reorders the queue only when a new element is added.
		/// </summary>
		ReorderWhenAdded,
		
		/// <summary>
		/// reorders the queue every time a task gets executed
		/// </summary>
		ReorderWhenExecuted
	}
}
