/*
 * Keeps static caches of prefabs loaded from Resources and a pool of reusable instances keyed by
 * GameObject name. Instantiate returns a pooled instance if one was pushed under that name;
 * otherwise it clones the cached prefab and names the clone after the prefab so that Push files it
 * under the same key. Animation prefabs have their own cache that can be filled from the shop
 * items, emptied one entry at a time or cleared, and each removal asks Unity to unload unused
 * assets.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabWorkController {
    static Dictionary<string, GameObject> animPrefabs = new Dictionary<string, GameObject>();

    static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Pool of instances waiting for reuse, keyed by prefab name.
    /// </summary>
    static Dictionary<string, List<GameObject>> objects = new Dictionary<string, List<GameObject>>();

    public PrefabWorkController (){
    }

    public static GameObject LoadPrefab(string prefabName){
        if( !prefabs.ContainsKey(prefabName) ){
            // The result is cached even when Resources.Load finds nothing, so a missing prefab is
            // stored as null and not looked up again.
            prefabs.Add(prefabName, Resources.Load(prefabName)as GameObject);
        }
        return prefabs[prefabName];
    }

    public static GameObject Instantiate(string prefabName){
        LoadPrefab(prefabName);
        // Pooled objects come back oldest first, with no reset beyond what Push did.
        if( objects.ContainsKey(prefabName) && objects[prefabName].Count>0 ){
            GameObject go = objects[prefabName][0];
            objects[prefabName].RemoveAt(0);
            return go;
        }else{
            if( !prefabs.ContainsKey(prefabName) ){
                return null;
            }
            GameObject go = GameObject.Instantiate( prefabs[prefabName] )as GameObject;
            // Naming the clone after the prefab is what lets Push return it to the right pool
            // list.
            go.name = prefabName;
            return go;
        }
    }

    public static void Push(GameObject go){
        if( !objects.ContainsKey(go.name) ){
            objects.Add(go.name, new List<GameObject>());
        }
        // Moving it to the scene root keeps it alive if its former parent is destroyed.
        go.transform.SetParent( null, false );
        objects[go.name].Add(go);
    }
    
    /** Animations */
    public static void loadAnimationForAveliblItems(){
        // Bomb and ship shop items are copied out of Saves and their animation prefabs loaded,
        // then the names listed by Bomb are loaded too.
        Dictionary<string, VirtualShopItem> virtualShopItems = new Dictionary<string, VirtualShopItem>( Saves.instance.getVirtualShopItemsForType("bomb") );
        foreach (KeyValuePair<string, VirtualShopItem> pair in virtualShopItems){
            loadAnimationPrefab( pair.Value.getAnimationPrefabName() );
        }
        
        virtualShopItems = new Dictionary<string, VirtualShopItem>( Saves.instance.getVirtualShopItemsForType("ship") );
        foreach (KeyValuePair<string, VirtualShopItem> pair in virtualShopItems){
            loadAnimationPrefab( pair.Value.getAnimationPrefabName() );
        }
        
        List<string> animationPrefabNames = Bomb.getAnimationsPrefabList();
        foreach( string prefabName in animationPrefabNames ){
            loadAnimationPrefab( prefabName );
        }
    }
    
    public static GameObject loadAnimationPrefab(string name){
        if (name == null) return null;
        // Null or empty names return null without touching the cache.
        if (name.Length == 0) {
            return null;
        }
        if( !animPrefabs.ContainsKey(name) ){
            animPrefabs.Add( name, Resources.Load(name)as GameObject);
        }
        return animPrefabs[name];
    }
    
    
    public static void RemoveAnimationPrefab(string name){
        animPrefabs.Remove(name);
        // Removing the entry only drops the cache's reference; UnloadUnusedAssets then frees what
        // nothing else still uses.
        Resources.UnloadUnusedAssets();
    }
    
    public static void clearAnimations(){
        animPrefabs.Clear();
        Resources.UnloadUnusedAssets();
    }
}
