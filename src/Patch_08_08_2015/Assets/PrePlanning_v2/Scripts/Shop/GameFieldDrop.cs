/*
 * Makes a field a drop target that reports the dragged element and this field upward as
 * HasChanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameFieldDrop : MonoBehaviour, IDropHandler {
	public void OnDrop(PointerEventData eventData)
	{
		SendMessageUpwards ("HasChanged", new DropInfo(DragHandeler.itemBeingDragged, gameObject), SendMessageOptions.DontRequireReceiver);
	}
}
