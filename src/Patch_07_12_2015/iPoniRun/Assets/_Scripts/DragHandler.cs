/*
 * Makes a UI element on a game field draggable by steering a 2D rigidbody toward the pointer
 * instead of setting its position directly. init must run first: it caches the RectTransform and
 * adds a frozen Rigidbody2D. setTypeAndSize then sizes the element and picks a circle or box
 * collider. The static itemBeingDragged marks the one element being dragged. Beginning and ending
 * a drag unfreeze and refreeze the body, toggle the collider and aim cross, and report to
 * IHasChanged handlers up the hierarchy, while OnDrag only stores the pointer position for Update
 * to turn into velocity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragHandeler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	/// <summary>
	/// Shared by every instance: it is non-null while any element is dragged, so touches and new
	/// drags elsewhere are ignored until OnEndDrag clears it.
	/// </summary>
	public static GameObject itemBeingDragged;
	public Item item;
	public bool isDraged;
	public Vector3 startPosition;
	public bool _isOn;
	/// <summary>
	/// Turning this off also hides the aim cross; while it is off, a drag attempt reports
	/// tryDragDisabledElem instead of moving.
	/// </summary>
	public bool isOn {
		get {
			return _isOn;
		}
		set {
			if (!value) {
				ShowCross(false);
			}
			_isOn = value;
		}
	}

	public VirtualShopItem info;
	public string id;
	RectTransform rt;
	public Image aim;
	Collider2D collider;
	Rigidbody2D rigitBody;
	public Vector2 size_;
	public Vector2 size {
		get {
			return size_;
		}
		private set {
			size_ = value;
		}
	}
	bool onField; 
	public void init () {
		rt = gameObject.GetComponent<RectTransform> ();
		isDraged = false;
		isOn = true;
		// The body starts with no gravity and every axis frozen; only a drag relaxes it to
		// rotation-only freezing.
		rigitBody = gameObject.AddComponent<Rigidbody2D> ();
		rigitBody.gravityScale = 0f;
		rigitBody.constraints = RigidbodyConstraints2D.FreezeAll;
		rigitBody.velocity = new Vector2 (0f, 0f);
		ShowCross (false);
	}

	public void setTypeAndSize (string _id, Vector2 _size) {
		size = _size;

		id = _id;
		info = ConfigManager.instance.getVirtualItemForId (id);
		aim.rectTransform.sizeDelta = size;
		rt.sizeDelta = size;
		// Offsets by half the size, so size (100, 80) gives (50, -40); the item gets the same
		// value.
		rt.anchoredPosition = new Vector2 (size.x / 2f, -size.y / 2f);
		if (item != null) {
			
			item.positionOnFieldReal = new Vector2 (size.x / 2f, -size.y / 2f);
		}

		collider = null;
		// Shooters and ships get a circle collider with a radius of half the width, and other
		// types get a box of the full size; the other shape is destroyed so one collider remains.
		if (info.type == VirtualShopItemType.VirtualShopItemTypeShooter
            || info.type == VirtualShopItemType.VirtualShopItemTypeShip) {
			BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D> ();
			if (boxCollider != null) {
				Destroy (boxCollider);
			}
			CircleCollider2D circleCollider = gameObject.GetComponent<CircleCollider2D> ();
			if (circleCollider == null) {
				circleCollider = gameObject.AddComponent<CircleCollider2D> ();
			}
			circleCollider.radius = size.x / 2f;
			collider = circleCollider;
            if (info.type == VirtualShopItemType.VirtualShopItemTypeShooter)
            {
                gameObject.layer = 10;
            }
            else
            {
				gameObject.layer = 11;
            }
		} else {
			CircleCollider2D circleCollider = gameObject.GetComponent<CircleCollider2D> ();
			if (circleCollider != null) {
				Destroy (circleCollider);
			}
			BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D> ();
			if (boxCollider == null) {
				boxCollider = gameObject.AddComponent<BoxCollider2D> ();
			}
			boxCollider.size = size;
			collider = boxCollider;
            if (info.type == VirtualShopItemType.VirtualShopItemTypeObstacleLike)
            {
                gameObject.layer = 9;
            }
            else
            {
                gameObject.layer = 12;
            }
		}
		// The collider starts disabled until a drag enables it. It is assigned only here, so this
		// must run before enablePhysic, Update or any drag.
		collider.enabled = false;
	}

	/// <summary>
	/// Resizes only the touch rect, leaving the collider and aim at their set size.
	/// </summary>
	public void SetTouchZone (Vector2 _s) {
		rt.sizeDelta = _s;
		if (item != null) {
			item.positionOnFieldReal = new Vector2 (_s.x / 2f, -_s.y / 2f);
		}
	}

	public void setOnField(bool _onField) {
		onField = _onField;
	}

	public void enablePhysic (bool enable) {
		collider.enabled = enable;
		if (!enable) {
			collider.attachedRigidbody.velocity = new Vector2 (0f, 0f);
		}
	} 

	public void removeTouchDelegate () {
		DestroyObject (GetComponent<EventTrigger> ());
	}

	public void touchStart() {
		if (itemBeingDragged != null || isDraged || !isOn) {
			return;
		}
		ShowCross (true);
	}

	public void touchEnd() {
		ShowCross (false);
	}

	void ShowCross(bool show = true) {
		aim.gameObject.SetActive (show);
	}

	public void OnDrop() {
		if (itemBeingDragged == null || isDraged) {
			return;
		}

		Transform t = transform;

		// Climbs until the parent holds GameFieldDrop, so the target matches what
		// GameFieldDrop.OnDrop itself sends.
		while(t.parent.GetComponent<GameFieldDrop>() == null)
		{
			t = t.parent;
		}

		GameObject target = t.parent.gameObject;

		SendMessageUpwards ("HasChanged", new DropInfo (itemBeingDragged, target), SendMessageOptions.DontRequireReceiver);
	}

	public void OnBeginDrag (PointerEventData eventData) {

		if (itemBeingDragged != null || isDraged) {
			return;
		}

		if (!isOn) {
			ExecuteEvents.ExecuteHierarchy<IHasChanged>(gameObject, null,
				(x, y) => x.tryDragDisabledElem(this));
			return;
		}

		if (item != null) {
			item.getUI ().baseCollider.enabled = false;
		}


		enablePhysic (true);
		rigitBody.constraints = RigidbodyConstraints2D.FreezeRotation;

		isDraged = true;

		itemBeingDragged = gameObject;
		startPosition = transform.position;

		ShowCross (true);

		ExecuteEvents.ExecuteHierarchy<IHasChanged>(gameObject, null,
			(x, y) => x.startDragElem(this));
	}

	public void OnDrag (PointerEventData eventData) {
		if (!isOn || info == null || !isDraged) {
			return;
		}
			
		// Only stores the pointer; Update applies the motion every frame.
		newPos = new Vector2 (eventData.position.x, eventData.position.y);

		SendMessageUpwards ("dragEvent", this, SendMessageOptions.DontRequireReceiver); 
	}

	Vector2 newPos;

	void Update() {
		// While on the field with physics on, y may not rise above -size.y/2, e.g. -40 for height
		// 80.
		if (rt.anchoredPosition.y > (-size.y/2f) && onField && collider.enabled) {
			rt.anchoredPosition = new Vector2 (rt.anchoredPosition.x, -size.y/2f);
		}

		if (isOn && info != null && isDraged && itemBeingDragged == gameObject) {
			Vector2 oldPos = new Vector2 (transform.position.x, transform.position.y);
			// Velocity is ten times the gap between the stored pointer and the current position,
			// e.g. a gap of (50, 0) gives (500, 0), so physics pulls the body toward the pointer.
			collider.attachedRigidbody.velocity = (newPos - oldPos) * 10f;
		}
	}

	public void OnEndDrag (PointerEventData eventData) {
		if (!isDraged) {
			
			return;
		}

		if (item != null) {
			item.getUI ().baseCollider.enabled = true;
		}
		// Disabling physics also zeroes velocity, so the element stops where it was released.
		enablePhysic (false);
		rigitBody.constraints = RigidbodyConstraints2D.FreezeAll;
		isDraged = false;
		itemBeingDragged = null;


		ShowCross (false);
		ExecuteEvents.ExecuteHierarchy<IHasChanged>(gameObject, null,
			(x, y) => x.endDrag());
	}

	public void dropPosition() {
		// Velocity is cleared so physics does not carry the element on after it returns to the
		// drag start.
		collider.attachedRigidbody.velocity = new Vector2 (0f, 0f);
		transform.position = startPosition;
	}

	public Vector2 positionOnField {
		get {
			return rt.anchoredPosition;
		}
		set {
			rt.anchoredPosition = value;
		}
	}
}
