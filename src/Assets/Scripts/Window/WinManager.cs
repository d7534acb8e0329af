/*
 * Keeps the windows on the canvas in a list, bottom first and top last, plus a list of windows
 * still sliding out. PushWin parents a window to the canvas and starts showWin, which runs
 * Initialize, may deactivate the previous top, and then calls winAdded, willApear, setAnimation
 * and active. Update drives every held window's slide each frame. A window that finishes sliding
 * out calls RemoveWin and reactivates the new top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum WinType {
	WinTypeNone,
	WinTypeAvatarChoise,
	WinTypeEventTask,
	WinTypeInventory,
	WinTypeShop,
	WinTypeMyBattlefield,
	WinTypeRaiting,
	WinTypeWheelType,
	WinTypeUserList,
	WinTypeItemsInfo,
	WinTypeTutorial,
	WinTypeSocialFriends
}

//--------------------------------------
//
// the stack of windows on the canvas, Map at the bottom
//
//----------------------------------------
public class WinManager : MonoBehaviour {

	public static WinManager instance = null;
	public static bool isLongScreen;

	public GameObject canvas;
	public Vector2 winSize;

	List<Window> queue = new List<Window>();
	List<Window> closing = new List<Window>();
	Dictionary<string, Sprite> sprites;

	/// <summary>
	/// Only the listed types can be created by type. WinTypeNone has no path here and is the type
	/// given to windows pushed by prefab path.
	/// </summary>
	static Dictionary<WinType, string> winPaths = new Dictionary<WinType, string>(){
		{WinType.WinTypeAvatarChoise, "Prefabs/Windows/AvatarChoiseWin"},
		{WinType.WinTypeEventTask, "Prefabs/Windows/EventWin"},
		{WinType.WinTypeInventory, "Prefabs/Windows/InventoryWin"},
		{WinType.WinTypeShop, "Prefabs/Windows/ShopWin"},
		{WinType.WinTypeMyBattlefield, "Prefabs/Windows/MyBaatlefieldWin"},
		{WinType.WinTypeRaiting, "Prefabs/Windows/RaitingWin"},
		{WinType.WinTypeWheelType, "Prefabs/Windows/WheelWin"},
		{WinType.WinTypeUserList, "Prefabs/Windows/PvpUserListWin"},
		{WinType.WinTypeItemsInfo, "Prefabs/Windows/ItemsInfo"},
		{WinType.WinTypeTutorial, "Prefabs/Windows/Tutorial"},
		{WinType.WinTypeSocialFriends, "Prefabs/Windows/SocialFriendsWin"}
	};

	/// <summary>
	/// Screen width over the canvas width: with winSize.x at 640, a 1280 pixel screen gives 2.
	/// </summary>
	public float getConvasScale {
		get { return Screen.width / winSize.x; }
	}

	public void Awake(){
		instance = this;
		if(canvas == null){
			canvas = gameObject;
		}
		winSize = canvas.GetComponent<RectTransform>().rect.size;
		// A window is long when height over width exceeds 1.9. For example, 1136 / 640 = 1.775
		// does not count as long.
		isLongScreen = winSize.y / winSize.x > 1.9f;
	}

	public void Update(){
		// Iterates over a copy because a slide that ends inside updateTranslation calls RemoveWin,
		// which changes queue and closing during the loop.
		List<Window> wins = new List<Window>(queue);
		closing.RemoveAll(w => w == null);
		wins.AddRange(closing);
		foreach(Window w in wins){
			if(w != null){
				w.updateTranslation();
			}
		}
	}

	/// <summary>
	/// The splash is read before the Map is added, and it is removed only after the Map's showing
	/// coroutine ends, so the queue is never empty in between.
	/// </summary>
	public IEnumerator StartGame(){
		Window splash = getBottomWin();
		Window map = create("Prefabs/Windows/Map", WinType.WinTypeNone);
		queue.Add(map);
		yield return StartCoroutine(showWin(map, null, eTranslation.TranslationNone, false));
		if(splash != null){
			RemoveWin(splash);
		}
	}

	Window create(string prefabPath, WinType type){
		GameObject go = Instantiate((GameObject)Resources.Load(prefabPath));
		go.transform.SetParent(canvas.transform, false);
		Window win = go.GetComponent<Window>();
		win.winType = type;
		return win;
	}

	// the window starts on the next frame, after its caller has set it up; a loader at once
	IEnumerator showWin(Window win, Window prev, eTranslation tr, bool deactivatePrev){
		// A window pushed inactive waits one frame before being activated. If it is destroyed in
		// that frame, Unity's null comparison ends the coroutine.
		if(!win.gameObject.activeSelf){
			yield return null;
			if(win == null){
				yield break;
			}
			win.gameObject.SetActive(true);
		}
		yield return win.StartCoroutine(win.Initialize());
		// The previous top is deactivated only after the new window's Initialize has finished, and
		// never when the same window is pushed again.
		if(deactivatePrev && prev != null && prev != win){
			prev.StartCoroutine(prev.dontActive(false));
		}
		win.winAdded();
		win.willApear();
		win.setAnimation(tr, true);
		win.StartCoroutine(win.active());
	}

	public GameObject PushWin(WinType type, float delay = 0f, bool deactivatePrev = true){
		return PushWin(create(winPaths[type], type).gameObject, eTranslation.TranslationBottom, delay, true, deactivatePrev);
	}

	public GameObject PushWin(string prefabPath, eTranslation tr, float delay = 0f, bool flag1 = true, bool deactivatePrev = true){
		return PushWin(create(prefabPath, WinType.WinTypeNone).gameObject, tr, delay, flag1, deactivatePrev);
	}

	public GameObject PushWin(GameObject win, eTranslation tr, float delay = 0f, bool flag1 = true, bool deactivatePrev = true){
		win.transform.SetParent(canvas.transform, false);
		Window w = win.GetComponent<Window>();
		// Only a window with a Loader stays active now. Every other window stays off until showWin
		// turns it on.
		win.SetActive(w.GetComponent<Loader>() != null);
		Window prev = getCurrentWindow();
		// prev is read before this step, and removing the window from both lists lets it be pushed
		// again without appearing twice.
		queue.Remove(w);
		closing.Remove(w);
		queue.Add(w);
		StartCoroutine(showWin(w, prev, tr, deactivatePrev));
		return win;
	}

	// pops the top window (hiding it when animated) and returns the new top
	public GameObject PullWin(bool animated, bool activeNext = false){
		Window top = getCurrentWindow();
		if(top == null){
			return null;
		}
		queue.Remove(top);
		// An animated pull keeps the window in closing so Update goes on sliding it down, and its
		// endTranslation later destroys it. Without animation the window is destroyed at once.
		if(animated){
			closing.Add(top);
			top.setAnimation(eTranslation.TranslationBottom, false);
		}else{
			Destroy(top.gameObject);
		}
		if(activeNext){
			ActiveCurrent();
		}
		Window cur = getCurrentWindow();
		return cur == null ? null : cur.gameObject;
	}

	public void RemoveWin(Window w){
		queue.Remove(w);
		closing.Remove(w);
		if(w != null){
			Destroy(w.gameObject);
		}
	}

	public void ActiveCurrent(){
		ActiveWin(getCurrentWindow());
	}

	public void ActiveBottom(){
		ActiveWin(getBottomWin());
	}

	public void ActiveInQueue(int index){
		ActiveWin(getWindowInQueue(index));
	}

	public void ActiveWin(Window w){
		// A window that is sliding out is not reactivated.
		if(w == null || w.state == Window.eWinState.WinStateDisappear){
			return;
		}
		w.gameObject.SetActive(true);
		w.StartCoroutine(w.active());
	}

	// a new window of the type, not pushed yet
	public Window GetWin(WinType t){
		return create(winPaths[t], t);
	}

	public Window GetWinType(WinType t){
		// Searches from the top, so the newest window of the type is returned.
		for(int i = queue.Count - 1; i >= 0; i--){
			if(queue[i].winType == t){
				return queue[i];
			}
		}
		return null;
	}

	public Window getBottomWin(){
		return queue.Count > 0 ? queue[0] : null;
	}

	public Window getCurrentWindow(){
		return queue.Count > 0 ? queue[queue.Count - 1] : null;
	}

	public int getQueueSize(){
		return queue.Count;
	}

	public Window getWindowInQueue(int i){
		return i >= 0 && i < queue.Count ? queue[i] : null;
	}

	// the Escape key (android back button) goes to the top window
	public void escapePressed(){
		Window w = getCurrentWindow();
		if(w != null){
			w.escape();
		}
	}

	/// <summary>
	/// No slide and deactivatePrev false, so the window below stays active under the loader.
	/// </summary>
	public static Loader showLoader(){
		GameObject go = PrefabWorkController.Instantiate("Prefabs/Windows/Loader");
		instance.PushWin(go, eTranslation.TranslationNone, 0f, true, false);
		return go.GetComponent<Loader>();
	}

	public static void hideLoader(){
		// Hides only the topmost loader. With no loader held it does nothing.
		for(int i = instance.queue.Count - 1; i >= 0; i--){
			Loader loader = instance.queue[i].GetComponent<Loader>();
			if(loader != null){
				loader.hideSelf();
				return;
			}
		}
	}

	public Sprite getSprite(string name, string defaultName = "nullImg"){
		// All sprites under Resources/Textures are loaded on the first call and keyed by name, so
		// a later sprite with the same name replaces an earlier one. A null or unknown name falls
		// back to defaultName, and the result is null if that is missing too.
		if(sprites == null){
			sprites = new Dictionary<string, Sprite>();
			foreach(Sprite s in Resources.LoadAll<Sprite>("Textures")){
				sprites[s.name] = s;
			}
		}
		Sprite sprite;
		if(name != null && sprites.TryGetValue(name, out sprite)){
			return sprite;
		}
		return sprites.TryGetValue(defaultName, out sprite) ? sprite : null;
	}
}
