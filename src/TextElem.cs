/*
 * Creates a floating UI text as a child of a parent, animates it once in Update, then destroys its
 * object. CreateTextElem builds the Text and this component, and the chained setters adjust
 * colour, size, position, duration and border before the animation runs.
 */
using UnityEngine;
using UnityEngine.UI;

public enum TextElemApearType
{
	Bulk,
	MoveUp
}

//--------------------------------------
//
// a floating text over a parent, centred on it: Bulk pops in with a scale, MoveUp floats up and fades; then it is destroyed
//
//----------------------------------------
public class TextElem : MonoBehaviour
{
	public Text text;
	public TextElemApearType apearType;
	public Color borderColor;
	public int borderWidth;

	float animTime = 1f;
	float t;
	Vector2 startPos;

	public static TextElem CreateTextElem(GameObject parent, string str, TextElemApearType type)
	{
		GameObject go = new GameObject();
		go.name = "TextElem";
		Text text = go.AddComponent<Text>();
		go.transform.SetParent(parent.transform, false);
		text.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		text.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
		// A fixed 600x100 box centred on the parent.
		text.rectTransform.sizeDelta = new Vector2(600, 100);
		text.alignment = TextAnchor.MiddleCenter;
		text.text = str;

		TextElem elem = go.AddComponent<TextElem>();
		elem.text = text;
		elem.apearType = type;
		return elem;
	}

	public TextElem setColor(Color c)
	{
		text.color = c;
		return this;
	}

	public TextElem setFontSize(int size)
	{
		text.fontSize = size;
		return this;
	}

	public TextElem setPosition(Vector2 pos)
	{
		text.rectTransform.anchoredPosition = pos;
		// MoveUp rises from startPos, so a text never given a position floats up from the centre.
		startPos = pos;
		return this;
	}

	public TextElem setAnimTime(float time)
	{
		animTime = time;
		return this;
	}

	public TextElem setBorderColor(Color c, int width)
	{
		borderColor = c;
		borderWidth = width;
		return this;
	}

	void Update()
	{
		t += Time.deltaTime;
		float k = Mathf.Clamp(t / animTime, 0, 1);
		if (apearType == TextElemApearType.Bulk)
		{
			// Bulk grows during the first 20 percent of the time and then stays full size: with 1
			// second, the scale is 0.5 at 0.1 s.
			float s = k < 0.2f ? k / 0.2f : 1f;
			transform.localScale = new Vector3(s, s, 1);
		}
		else
		{
			// MoveUp rises 100 units and fades to transparent over the whole time.
			text.rectTransform.anchoredPosition = new Vector2(startPos.x, startPos.y + 100f * k);
			Color c = text.color;
			text.color = new Color(c.r, c.g, c.b, 1 - k);
		}
		if (t >= animTime)
		{
			Destroy(gameObject);
		}
	}
}
