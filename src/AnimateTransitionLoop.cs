using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AnimateTransitionLoop : MonoBehaviour
{
    public AnimationData data = null;

    // Start is called before the first frame update
    void Start()
    {
        // Plays the start animation once, then the loop animation, which requires a SpriteAnimator
        // on the same object.
        this.GetComponent<SpriteAnimator>().beginAnimThenPlayAnim(this.data.GetAnimation("start"), this.data.GetAnimation("loop"));
    }
}
