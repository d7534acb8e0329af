// Stand-in for the app store's billing (in-app purchases): every purchase answers unpaid (the error delegate),
// a restore restores nothing; only a test's own call (payForTest) makes the next purchase of a pack succeed.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void purchaseCompliteDelegate(string itemId);
public delegate void purchaseErrorDelegate();
public delegate void restoreEndDelegate();

public class Store : MonoBehaviour
{
    public static Store instance = null;

    static List<string> paid = new List<string>();

    public void Awake()
    {
        instance = this;
    }

    public void StartUnit()
    {
        Debug.Log("Store: billing stand-in started");
    }

    // for tests only: the next purchase of this pack succeeds
    public static void payForTest(string inappId)
    {
        paid.Add(inappId);
    }

    public void PayPack(string inappId, purchaseCompliteDelegate onDone, purchaseErrorDelegate onError)
    {
        StartCoroutine(answer(() =>
        {
            if (paid.Remove(inappId))
            {
                onDone(inappId);
            }
            else
            {
                Debug.Log("Store: purchase of " + inappId + " not paid");
                onError();
            }
        }));
    }

    public void RestorePurchases(purchaseCompliteDelegate perItem, purchaseErrorDelegate onError, restoreEndDelegate onEnd)
    {
        StartCoroutine(answer(() => onEnd()));
    }

    IEnumerator answer(System.Action a)
    {
        yield return null;
        a();
    }
}
