// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Image, Text, Selectable, Button, InputField, layout groups, GraphicRaycaster, mesh effects (plain state, no rendering).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		Color graphicColor = new Color(1f, 1f, 1f, 1f);

		/// <summary>
		/// Unlike Unity, where setting color marks the vertices dirty, this setter only stores the
		/// value, and no setter in this stub calls SetVerticesDirty.
		/// </summary>
		public Color color { get { return graphicColor; } set { graphicColor = value; } }

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// Lets the mesh effects on this object modify a fresh (empty) mesh, as a uGUI rebuild would.
		public void SetVerticesDirty()
		{
			// The effects run at once here, while Unity only registers the graphic and rebuilds it
			// at the next canvas update.
			if (!IsActive()) return;
			foreach (Component c in gameObject.components.ToArray()) {
				BaseMeshEffect effect = c as BaseMeshEffect;
				if (effect == null || effect.destroyed) continue;
				try {
					effect.ModifyMesh(new VertexHelper());
				} catch (Exception e) {
					Debug.Exception(e, effect);
				}
			}
		}

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			graphicColor = ((Graphic)from).graphicColor;
		}
	}

	public class Image : Graphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }

		public enum Origin360 { Bottom = 0, Right = 1, Top = 2, Left = 3 }

		Sprite imageSprite;
		Type imageType = Type.Simple;
		FillMethod method = FillMethod.Radial360;
		int origin;
		float amount = 1f;

		public Sprite sprite { get { return imageSprite; } set { imageSprite = value; } }

		public Type type { get { return imageType; } set { imageType = value; } }

		// As uGUI: changing the method resets fillOrigin.
		public FillMethod fillMethod
		{
			get { return method; }
			set { if (method != value) { method = value; origin = 0; } }
		}

		public int fillOrigin { get { return origin; } set { origin = value; } }

		public float fillAmount { get { return amount; } set { amount = Mathf.Clamp01(value); } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			Image i = (Image)from;
			imageSprite = i.imageSprite; imageType = i.imageType; method = i.method; origin = i.origin; amount = i.amount;
		}
	}

	public class Text : Graphic
	{
		string content = "";
		Font textFont;
		int size = 14;
		TextAnchor anchor = TextAnchor.UpperLeft;

		public string text { get { return content; } set { content = value ?? ""; } }

		public Font font { get { return textFont; } set { textFont = value; } }

		public int fontSize { get { return size; } set { size = value; } }

		public TextAnchor alignment { get { return anchor; } set { anchor = value; } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			Text t = (Text)from;
			content = t.content; textFont = t.textFont; size = t.size; anchor = t.anchor;
		}
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		bool isInteractable = true;
		ColorBlock colorBlock = new ColorBlock {
			normalColor = new Color(1f, 1f, 1f, 1f),
			highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
			pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
			disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
		};
		Image targetImage;

		public bool interactable { get { return isInteractable; } set { isInteractable = value; } }

		public ColorBlock colors { get { return colorBlock; } set { colorBlock = value; } }

		// The target Image: the one set, else the Image on the same object.
		public Image image
		{
			// Unity's image returns targetGraphic as an Image with no fallback, while this stub
			// falls back to the Image on the same object.
			get { return targetImage != null ? targetImage : GetComponent<Image>(); }
			set { targetImage = value; }
		}

		public Animator animator { get { return GetComponent<Animator>(); } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			Selectable s = (Selectable)from;
			isInteractable = s.isInteractable;
			colorBlock = s.colorBlock;
			targetImage = (Image)Cloner.Remap(s.targetImage, map);
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		readonly ButtonClickedEvent click = new ButtonClickedEvent();

		public Button()
		{
			click.owner = this;
		}

		public ButtonClickedEvent onClick { get { return click; } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			click.CopyPersistent(((Button)from).click);
		}
	}

	public class InputField : Selectable
	{
		string content = "";

		// the Text that shows what is typed
		public Text textComponent;

		public string text
		{
			get { return content; }
			set
			{
				content = value ?? "";
				// Unity's InputField also applies its character limit and validation and raises
				// onValueChanged, but this stub only stores the string and copies it to
				// textComponent.
				if (textComponent != null) textComponent.text = content;
			}
		}

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			content = ((InputField)from).content;
			textComponent = (Text)Cloner.Remap(((InputField)from).textComponent, map);
		}
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		TextAnchor anchor = TextAnchor.UpperLeft;

		public TextAnchor childAlignment { get { return anchor; } set { anchor = value; } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			anchor = ((LayoutGroup)from).anchor;
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		Vector2 cell = new Vector2(100f, 100f);
		Vector2 space;

		public Vector2 cellSize { get { return cell; } set { cell = value; } }

		public Vector2 spacing { get { return space; } set { space = value; } }

		internal override void CopyState(Component from, Dictionary<Object, Object> map)
		{
			base.CopyState(from, map);
			GridLayoutGroup g = (GridLayoutGroup)from;
			cell = g.cell; space = g.space;
		}
	}

	/// <summary>
	/// This class is empty in this stub, while Unity's GraphicRaycaster finds the Graphics under a
	/// pointer for the EventSystem.
	/// </summary>
	public class GraphicRaycaster : UIBehaviour
	{
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}

	// Always an empty vertex stream headless.
	public class VertexHelper
	{
		public VertexHelper()
		{
		}

		public int currentVertCount { get { return 0; } }

		public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); }

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
		}
	}
}
