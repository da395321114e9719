/*
 * Each time the object is enabled, optionally snaps its RectTransform to BeginScale and tweens it
 * over ScaleTime seconds back to the scale captured in Awake.
 */
using DG.Tweening;
using UnityEngine;

public class ViewUIAnimation : MonoBehaviour
{

    public bool IsScaleAnimation;
    public float ScaleTime;
    public Vector3 BeginScale;
    
    private Vector3 originScale;
    private RectTransform RT;

    void Awake()
    {
        if (RT == null)
            RT = GetComponent<RectTransform>();

        originScale = RT.localScale;
    }

    private void OnEnable()
    {
        if (IsScaleAnimation)
        {
            RT.localScale = BeginScale;
            RT.DOScale(originScale, ScaleTime);
        }
    }
}
