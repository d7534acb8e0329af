/*
 * Pairs the dragged object with its drop target for HasChanged messages.
 */
using UnityEngine;

public class DropInfo {
	public GameObject obj, target;

	public DropInfo (GameObject _obj, GameObject _target) {
		obj = _obj;
		target = _target;
	}
}
