using UnityEngine;

// the animation of a monster or a bomb (a placeholder of the Spine animation): keeps the animation it plays
public class ItemAnimationController : MonoBehaviour
{
    public RectTransform rt;
    public string currentAnimation = string.Empty;

    public void Awake()
    {
        if (rt == null)
        {
            rt = GetComponent<RectTransform>();
        }
    }

    public void initAndStartAnimation()
    {
        currentAnimation = "idle";
    }

    public void stopAllAnimations()
    {
        currentAnimation = string.Empty;
    }

    public void dieAnim()
    {
        currentAnimation = "die";
    }
}
