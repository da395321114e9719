using UnityEngine;

public class DriverControllerScript : MonoBehaviour
{
    public Animator animator;

    // Use this for initialization
    void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Maps the axis range -1..1 onto 0..1. For example, -1 gives 0, 0 gives 0.5 and 1 gives 1.
        animator.SetFloat("Steer", (Input.GetAxis("Horizontal") + 1f) / 2f);
    }
}
