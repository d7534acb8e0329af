/*
 * Base for objects placed on the battle field, holding their shop data, RectTransform and size.
 * Ship and Obstacle fill these in in their own init.
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------
//
// Class for object in shopZone screen
//
//----------------------------------------

public class Item : MonoBehaviour 
{

	public VirtualShopItem info;
	/// <summary>
	/// Stays zero until a subclass sets it in init, and position converts through it.
	/// </summary>
	protected Vector2 fieldSize = new Vector2(0, 0);
	protected Vector2 _size;
	protected Vector2 _positionOnFieldStatic;

	public Item()
	{

	}


	public virtual ItemUI getUI()
	{
		return null;
	}

	public VirtualShopItemType type { get; protected set;}
	public RectTransform rt { get; protected set;}


	public Vector2 size
	{
		get{ return _size;}
	}
	public Vector2 positionOnFieldStatic
	{
		get{ return _positionOnFieldStatic;}
		// Setting the home position also moves the object there at once.
		set{ _positionOnFieldStatic = value; positionOnFieldReal = value;}
	}

	public Vector2 positionOnFieldReal
	{
		get{ return rt.anchoredPosition;}
		set{ rt.anchoredPosition = value;}
	}
		

	public Vector2 position
	{
		// Converts the current anchored position into field coordinates using fieldSize.
		get{ return GameManager.fieldPosToCoord(positionOnFieldReal, fieldSize);}
	}

	public bool isObstacle
	{
		get{ return info.isObstacle; }
	}

	public virtual float intersect(Vector2 position, float r)
	{
		return 0.0f;
	}
}

public interface ItemColliderDel
{
	void CollideTriger();
}
