/*
 * Slides an object in from an offset when the scene loads. Each frame it places the object at its
 * Awake position plus the normalized direction times animateIn sampled at Time.timeSinceLevelLoad,
 * then disables itself once that time reaches the curve's last key. A RectTransform moves by
 * anchoredPosition and anything else by world position; AnimateOut lets a caller pose it along
 * another curve.
 */
using UnityEngine;

public class AnimateInUI : MonoBehaviour
{
    RectTransform trans;
    Vector2 OriginalPos;
    public AnimationCurve animateIn;
    public Vector2 direction;

    public RectTransform RecTrans{
        get{return trans;}
    }

    void Awake()
    {
        trans = this.GetComponent<RectTransform>();

        if (trans == null)
        {
            OriginalPos = this.transform.position;
        }
        else
        {

            OriginalPos = trans.anchoredPosition;
        }
    }

    void Update()
    {
        if (trans == null)
        {
            // The sum is a Vector2, so world z becomes 0; direction (0, 2) with a curve value of
            // 50 gives an offset of (0, 50).
            this.transform.position = OriginalPos + ((Vector2)this.direction.normalized * animateIn.Evaluate(Time.timeSinceLevelLoad));
            // The clock is time since scene load, not since enable, so an object enabled later
            // starts mid-curve or disables at once.
            if (Time.timeSinceLevelLoad >= animateIn.keys[animateIn.length - 1].time){
                this.enabled = false;
            }
            
            this.transform.position = OriginalPos + ((Vector2)this.direction.normalized * animateIn.Evaluate(Time.timeSinceLevelLoad));
            if (Time.timeSinceLevelLoad >= animateIn.keys[animateIn.length - 1].time){
                this.enabled = false;
            }
        }
        else
        {
            trans.anchoredPosition = OriginalPos + ((Vector2)this.direction.normalized * animateIn.Evaluate(Time.timeSinceLevelLoad));
            if (Time.timeSinceLevelLoad >= animateIn.keys[animateIn.length - 1].time){
                this.enabled = false;
            }
            
            trans.anchoredPosition = OriginalPos + ((Vector2)this.direction.normalized * animateIn.Evaluate(Time.timeSinceLevelLoad));
            if (Time.timeSinceLevelLoad >= animateIn.keys[animateIn.length - 1].time){
                this.enabled = false;
            }
        }
    }

    /// <summary>
    /// progress is used as the curve time exactly as given; nothing here advances it or disables
    /// the component.
    /// </summary>
    public void AnimateOut(float progress, AnimationCurve animateOut)
    {
        if (trans == null)
        {
            this.transform.position = OriginalPos + ((Vector2)this.direction.normalized * animateOut.Evaluate(progress));
        }
        else
        {
            trans.anchoredPosition = OriginalPos + ((Vector2)this.direction.normalized * animateOut.Evaluate(progress));
        }
    }

    void OnDrawGizmosSelected()
    {
        if (trans == null)
        {
            // Draws a 10-unit ray along direction in the editor.
            Gizmos.DrawRay(this.transform.position, this.direction.normalized * 10);
        }
        else
        {
            Gizmos.DrawRay(this.GetComponent<RectTransform>().position, this.direction.normalized * 10);
        }
    }
}
