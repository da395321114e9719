using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneExit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Escape returns to this menu scene, which must be in the build.
        if (Input.GetKeyDown("escape"))
            SceneManager.LoadScene("SchoolSceneMenu");
    
    }
}
