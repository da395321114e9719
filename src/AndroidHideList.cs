/*
 * MonoBehaviour holding only inspector-set data: an event and lists of objects to hide, objects to
 * show and animations. It has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AndroidHideList : MonoBehaviour
{
    public UnityEvent OnAndroidEvent;
    public List<GameObject> HideList = new();
    public List<GameObject> ShowList = new();
    public List<Animation> HideAnimationList = new();
}
