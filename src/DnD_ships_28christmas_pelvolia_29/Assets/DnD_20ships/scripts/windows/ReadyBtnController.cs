/*
 * Forwards clicks of a ready button to a callback while active, keeping the Button's interactable
 * state in step with its own flag.
 */
using UnityEngine;
using UnityEngine.UI;

// the ready button of the battle windows: its Button calls clicked()
public class ReadyBtnController : MonoBehaviour
{
    public RectTransform rt;
    btnCalback btnDelegate;
    bool isActive;

    public void Awake()
    {
        if (rt == null)
        {
            rt = GetComponent<RectTransform>();
        }
    }

    public void setActive(bool active)
    {
        isActive = active;
        GetComponent<Button>().interactable = active;
    }

    public void setDelegate(btnCalback del)
    {
        btnDelegate = del;
    }

    public void clicked()
    {
        // Clicks while inactive, or before setDelegate, do nothing.
        if (isActive && btnDelegate != null)
        {
            btnDelegate();
        }
    }
}
