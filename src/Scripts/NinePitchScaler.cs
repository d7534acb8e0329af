/*
 * On each inspector change, sets sizeDelta to startSize divided by local scale; 100 at scale 2
 * becomes 50.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class NinePitchScaler : MonoBehaviour {

	private RectTransform rt;

	[SerializeField]
	public Vector2 startSize;

	private void OnValidate()
	{
		if (rt == null) { rt = GetComponent<RectTransform>(); }
		rt.sizeDelta = new Vector2 (
				startSize.x / transform.localScale.x,
				startSize.y / transform.localScale.y
		);
	}
}
