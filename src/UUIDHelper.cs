/*
 * Logs this device's unique identifier. When UUIDPermisson is on and the identifier is not in
 * UUIDs, it shows Tip, waits five seconds and calls Application.Quit, which has no effect in the
 * editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class UUIDHelper : MonoBehaviour
{
    public bool UUIDPermisson = true;
    public List<string> UUIDs;
     [SerializeField]
    public GameObject Tip;
    IEnumerator Start ()
    {
        Debug.Log(SystemInfo.deviceUniqueIdentifier);
        yield return null;
        if(UUIDPermisson && !UUIDs.Contains(SystemInfo.deviceUniqueIdentifier)) {
            Tip.SetActive(true);
            yield return new WaitForSeconds(5);
            Application.Quit();
            Debug.Log("Quit with wrong uuid!");
        }
    }
}
