/*
 * Collects events as they are pushed and applies them in push order when Update runs, then empties
 * the list.
 */
using UnityEngine;

namespace Game
{
	public class EventQueue : System.Collections.Generic.IEnumerable<Event>
	{
		public int Count { get { return Events.Count; } }

		public void Clear()
		{
			Events.Clear();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public System.Collections.Generic.IEnumerator<Event> GetEnumerator()
		{
			return this.Events.GetEnumerator();
		}

		public void Push(Event e)
		{
			Events.Add(e);
		}

		public void Update()
		{
			// Count is re-read on every pass, so events pushed by Apply during this loop also run
			// before the clear.
			for (int i = 0; i < Events.Count; ++i) {
				Events[i].Apply();
			}
			Events.Clear();
		}

		public System.Collections.Generic.List<Event> Events = new System.Collections.Generic.List<Event>();
	}
}
