/*
 * Plays a laser shot. Two beam images swap between sprite1 and sprite2 every 0.07 s while the
 * object grows to half scale, pulses, shrinks again and is destroyed after 2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------
//
// this class needs to LaserShootAnimate
//
//----------------------------------------

public class LazerAnimation : MonoBehaviour 
{
	public UnityEngine.UI.Image img1;
	public UnityEngine.UI.Image img2;
	public RectTransform centerImg;
	Rect startRect;
	public Sprite sprite1;
	public Sprite sprite2;
	float switchImgTime = 0;
	bool isFirstSprite = true;


	float t = 0;
	float length1;
	float length2;

	public LazerAnimation()
	{
		
	}

	void Start()
	{
		img1.sprite = sprite1;
		img2.sprite = sprite1;
		isFirstSprite = true;
	}

	public void setLength(float l1, float l2)
	{
		length1 = l1;
		length2 = l2;
		img1.rectTransform.sizeDelta = new Vector2(img1.rectTransform.sizeDelta.x, l1);
		img2.rectTransform.sizeDelta = new Vector2(img2.rectTransform.sizeDelta.x, l2);
	}
	void Update()
	{
		t += Time.deltaTime;
		switchImgTime += Time.deltaTime;

		if (switchImgTime > 0.07f) 
		{
			img1.sprite = isFirstSprite ? sprite2 : sprite1;
			img2.sprite = isFirstSprite ? sprite2 : sprite1;
			switchImgTime = 0;
			isFirstSprite = !isFirstSprite;

		}
		// Scale rises from 0 to 0.5 over the first half second, holds until 1.5 s and falls back
		// to 0 by 2 s, plus a wobble of 0.04 * sin(10t). At t = 0.25 the base value is 0.25.
		float scale = (t < 1.5f ? Mathf.Clamp(t / 0.5f, 0, 1) * 0.5f : Mathf.Clamp((2-t) / 0.5f, 0, 1) * 0.5f) + 0.04f * Mathf.Sin(t * 10);
		transform.localScale = new Vector3(scale, scale, scale);
		// Dividing the heights by the scale keeps the beams' on-screen lengths at the values given
		// to setLength.
		img1.rectTransform.sizeDelta = new Vector2(img1.rectTransform.sizeDelta.x, length1 / scale);
		img2.rectTransform.sizeDelta = new Vector2(img2.rectTransform.sizeDelta.x, length2 / scale);
		if (t >= 2)
		{
			Destroy(gameObject);
		}
	}
}
