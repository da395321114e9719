/*
 * Fires animator triggers named in animationStates at random intervals between MinSwitchTime and
 * MaxSwitchTime, and never repeats the trigger it fired last. SetRandom stops the cycle by firing
 * the first listed trigger, or restarts it with the timer at zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class AiRobotAnimatorController : MonoBehaviour
{
    public Animator animator;
    public List<string> animationStates = new List<string>();
    
    public float MinSwitchTime;
    public float MaxSwitchTime = 5f;
    public bool isRandom = true;
    private float timer;
    public string currentStateName;


    void Start()
    {
        timer = Random.Range(MinSwitchTime, MaxSwitchTime);
    }

    void Update()
    {
        if (isRandom)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                PlayRandomAnimation();
                // A new interval is drawn after each switch, so the gaps vary, e.g. anywhere from
                // 0 to 5 seconds with the default bounds.
                timer = Random.Range(MinSwitchTime, MaxSwitchTime);
            }
        }
    }

    public void SetRandom(bool ison)
    {
        isRandom = ison;
        if (!isRandom)
        {
            // When random switching is turned off, the first entry acts as the state to hold.
            animator.SetTrigger(animationStates[0]);
            currentStateName = animationStates[0];
        }
        else
        {
            // A zero timer makes the next Update switch animation at once.
            timer = 0;
        }
    }

    void PlayRandomAnimation()
    {
        var otherStates = animationStates.FindAll(v =>
        {
            return v != currentStateName;
        });
        
        // The int overload of Random.Range excludes the upper bound, so the index stays inside
        // otherStates.
        int randomIndex = Random.Range(0, otherStates.Count);
        string newState = otherStates[randomIndex];
        currentStateName = newState;
        
        // 播放新动画
        animator.SetTrigger(newState);
    }
}
