/*
 * Holds one collider shape for a GameObject: circleInfo or rectInfo, with collisionInfoType
 * telling which constructor set it.
 */
using UnityEngine;

public class CollisionInfo {
	public GameObject go;
	public Vector3 circleInfo;
	public Rect rectInfo;
	public CollisionInfoType collisionInfoType;
	public CollisionInfo (GameObject _go, Vector3 _circleInfo) {
		go = _go;
		circleInfo = _circleInfo;
		collisionInfoType = CollisionInfoType.CollisionInfoCircle;
	}

	public CollisionInfo (GameObject _go, Rect _rectInfo) {
		go = _go;
		rectInfo = _rectInfo;
		collisionInfoType = CollisionInfoType.CollisionInfoRect;
	}
}
