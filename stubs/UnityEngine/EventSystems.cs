// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, event data, drag/drop handler interfaces, ExecuteEvents, EventTrigger.
using System;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public class BaseEventData
	{
		// Non-Unity: Unity's constructor takes the EventSystem, which does not exist headless.
		public BaseEventData()
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		// Non-Unity constructor (see BaseEventData); the host sets `position` in screen pixels.
		public PointerEventData()
		{
		}

		public Vector2 position { get; set; }
	}

	public interface IEventSystemHandler
	{
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler
	{
		void OnDrop(PointerEventData eventData);
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		// Walks root, its parent, ...; on the first object with an active and enabled T handler, calls every such handler and returns that object.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			if (root == null) return null;
			for (Transform t = root.transform; t != null; t = t.parentT) {
				GameObject go = t.go;
				bool found = false;
				foreach (Component c in go.components.ToArray()) {
					if (!(c is T) || c.destroyed) continue;
					Behaviour b = c as Behaviour;
					if (b != null && !(b.enabled && go.activeInHierarchy)) continue;
					found = true;
					try {
						callbackFunction((T)(object)c, eventData);
					} catch (Exception e) {
						Debug.Exception(e, c);
					}
				}
				if (found) return go;
			}
			return null;
		}
	}

	public class EventTrigger : MonoBehaviour
	{
	}
}
