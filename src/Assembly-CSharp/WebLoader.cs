/*
 * Wraps Unity WWW requests in coroutines on this component, reached through the static instance
 * set in Awake. Each public method builds a request and hands it, with a callback, to the load
 * coroutine. load waits for completion and then calls back once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

//--------------------------------------
//
// loads data, configs and images from the web; a failed request answers with an empty string
//
//----------------------------------------
public class WebLoader : MonoBehaviour {
	public delegate void loadedDelegate(string data);

	public static WebLoader instanse = null;

	public void Awake(){
		instanse = this;
	}

	public void loadDataParam(string url, Dictionary<string,object> postParams, loadedDelegate del){
		WWWForm form = new WWWForm();
		foreach(KeyValuePair<string,object> pair in postParams){
			// Each value is sent as its ToString text.
			form.AddField(pair.Key, pair.Value.ToString());
		}
		StartCoroutine(load(new WWW(url, form), del));
	}

	public void loadConfig(string url, loadedDelegate del){
		StartCoroutine(load(new WWW(url), del));
	}

	public void loadImgToUIImage(string url, Image img){
		WWW www = new WWW(url);
		StartCoroutine(load(www, delegate(string data){
			// An empty answer stands for an error or an empty body, and a null image is skipped.
			// The texture is read from the same finished request.
			if(data.Length > 0 && img != null){
				Texture2D texture = www.texture;
				img.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
		}));
	}

	IEnumerator load(WWW www, loadedDelegate del){
		yield return www;
		if(www.error != null){
			Debug.Log("WebLoader error " + www.error);
			del(string.Empty);
		}else{
			del(www.text);
		}
	}
}
