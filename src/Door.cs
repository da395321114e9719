/*
 * Opens and closes a door by mouse click. Each frame, when Fire1 is pressed, the Player-tagged
 * object is within 2 units of this door and the camera ray under the mouse hits a collider tagged
 * "Door", it plays DoorOpen or DoorClose on this object's Animation and flips the opened flag.
 */
using UnityEngine;

    public class Door : MonoBehaviour
    {
        private float distance;
        private GameObject player;
        private bool opened;
        private Ray ray;

        void Start()
        {
            player = GameObject.FindGameObjectWithTag("Player");
            opened = false;
        }

        void Update()
        {
            if (opened == false)
            {
                distance = Vector3.Distance(this.transform.position, player.transform.position);
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Input.GetButtonDown("Fire1") && distance < 2f && Physics.Raycast(ray, out RaycastHit hit))
                {
                    // Only the tag is tested, so any Door-tagged collider under the cursor
                    // triggers this component when the player is near this door.
                    if (hit.collider.gameObject.tag == "Door")
                    {
                        this.gameObject.GetComponent<Animation>().Play("DoorOpen");
                        opened = true;//开门
                    }
                }
            }
            else
            {
                distance = Vector3.Distance(this.transform.position, player.transform.position);
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Input.GetButtonDown("Fire1") && distance < 2f && Physics.Raycast(ray, out RaycastHit hit))
                {
                    if (hit.collider.gameObject.tag == "Door")
                    {
                        this.gameObject.GetComponent<Animation>().Play("DoorClose");
                        opened = false;//关门
                    }
                }
            }

        }
    }
