/*
 * Fades a SpriteRenderer on the same object by setting its alpha from fadeAnimation each frame
 * while keeping its colour. Once the elapsed time reaches the curve's last key it sets IsDone,
 * disables itself and, if destroyWhenDone is set, destroys the object. RestartAnimation applies
 * the curve's first value at once and re-enables the component to play again.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaFade : MonoBehaviour
{
    public AnimationCurve fadeAnimation;
    public bool destroyWhenDone = false;
    SpriteRenderer spriteRen;

    float timePassed = 0;
    bool isDone = false;

    private void Awake()
    {
        this.spriteRen = this.GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        this.timePassed = 0;
    }

    public bool IsDone {
        get{
            return isDone;
        }
    }

    public void RestartAnimation()
    {
        this.timePassed = 0;
        this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.fadeAnimation.Evaluate(timePassed));
        this.isDone = false;
        this.enabled = true;
    }

    private void Update()
    {
        timePassed += Time.deltaTime;

        this.spriteRen.color = new Color(this.spriteRen.color.r, this.spriteRen.color.g, this.spriteRen.color.b, this.fadeAnimation.Evaluate(timePassed));
        if (timePassed >= this.fadeAnimation.keys[this.fadeAnimation.keys.Length - 1].time)
        {
            this.isDone = true;
            this.enabled = false;
            if (this.destroyWhenDone)
                Destroy(this.gameObject);
        }
    }
}
