using UnityEngine;

// fills its graphic to Offset (0..1): the level progress bar on the map and the damage bar in a battle
public class Filler : MonoBehaviour
{
	[SerializeField]
	float offset;

	public float Offset
	{
		get { return offset; }
		set { offset = Mathf.Clamp(value, 0, 1); }
	}
}
