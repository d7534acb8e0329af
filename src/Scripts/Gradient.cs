/*
 * Recolours a UI graphic's mesh as a two-colour gradient. ModifyMesh finds the mesh's extent along
 * the chosen axis and maps each vertex to a 0–1 position. It then lerps from EndColor at the low
 * edge to StartColor at the high edge, shifted by Offset. When colours are changed from code,
 * ApplyProperties must be called so the mesh is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
	[SerializeField]
	public Type GradientType = Type.Vertical;

	[Range(-1.5f, 1.5f)]
	[SerializeField]
	public float Offset = 0f;

	[SerializeField]
	public Color32 StartColor = new Color (161f / 255f, 207f / 255f, 34f / 255f);

	[SerializeField]
	public Color32 EndColor = new Color (68f / 255f, 162f / 255f, 43f / 255f);

	private Graphic m_Graphic;

	protected Graphic myGraphic
	{
		get
		{
			if (this.m_Graphic == null) { m_Graphic = GetComponent<Graphic>(); }

			return m_Graphic;
		}
	}

	/// <summary>
	/// Marking the vertices dirty makes the graphic run ModifyMesh again; without this, colours set
	/// from code wait for the next rebuild.
	/// </summary>
	public void ApplyProperties()
	{
		if(myGraphic != null)
			myGraphic.SetVerticesDirty ();
	}

	#region implemented abstract members of BaseMeshEffect

	public override void ModifyMesh (VertexHelper helper)
	{
		if (!IsActive () || helper.currentVertCount == 0)
			return;

		var _vertexList = new List<UIVertex> ();
		helper.GetUIVertexStream (_vertexList);

		int nCount = _vertexList.Count;

		switch (GradientType) 
		{
		case Type.Vertical:

			// Both extremes start at the first vertex, and the loop scans the rest to find the
			// full y range.
			float bottomY = _vertexList [0].position.y;
			float topY = _vertexList [0].position.y;
			float yPos = 0;

			for (int i = nCount - 1; i >= 1; --i) 
			{
				yPos = _vertexList [i].position.y;

				if (yPos > topY) 
					topY = yPos;
				else if (yPos < bottomY) 
					bottomY = yPos;
			}

			float _uiElementHeight =  1 / (topY - bottomY);

			UIVertex uiVertex = new UIVertex ();

			for (int i = 0; i < helper.currentVertCount; i++)
			{
				helper.PopulateUIVertex (ref uiVertex, i); 
				// Color32.Lerp clamps its factor to 0..1. A vertex halfway up with Offset 0.25
				// gets 0.25, so its colour lies a quarter of the way from EndColor to StartColor.
				uiVertex.color = Color32.Lerp (EndColor, StartColor, (uiVertex.position.y - bottomY) * _uiElementHeight - Offset);
				helper.SetUIVertex (uiVertex, i); 
			}

			break;

		case Type.Horizontal:

			float leftX = _vertexList [0].position.x;
			float rightX = _vertexList [0].position.x;
			float xPos = 0;

			for (int i = nCount - 1; i >= 1; --i) 
			{
				xPos = _vertexList [i].position.x;

				if (xPos > rightX) 
					rightX = xPos;
				else if (xPos < leftX) 
					leftX = xPos;
			}

			float _uiElementWidth = 1 / (rightX - leftX);
			UIVertex _uiVertex = new UIVertex ();

			for (int i = 0; i < helper.currentVertCount; i++)
			{
				helper.PopulateUIVertex (ref _uiVertex, i); 
				// This is the same mapping along x, with EndColor at the left edge and StartColor
				// at the right.
				_uiVertex.color = Color32.Lerp (EndColor, StartColor, (_uiVertex.position.x - leftX) * _uiElementWidth - Offset);
				helper.SetUIVertex (_uiVertex, i); 
			}

			break;
		}
	}

	#endregion

	public enum Type
	{
		Vertical,
		Horizontal
	}
}
