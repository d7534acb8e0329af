/*
 * Fades its object out linearly over disapearTime seconds, then destroys it; at t = 1 the opacity
 * is (2 - 1) / 2 = 0.5.
 */
using UnityEngine;

//--------------------------------------
//
// this class needs to disapear of cross shoot
//
//----------------------------------------

public class CrossDisapear : MonoBehaviour 
{
	private const float disapearTime = 2f;
	private float t = 0;

	public CrossDisapear()
	{
		
	}

	void Update()
	{
		t += Time.deltaTime;
		Utils.setOpacity((disapearTime - t) / disapearTime, transform);
		if (t >= disapearTime)
		{
			Destroy(gameObject);
		}
	}
}
