using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuButton : MonoBehaviour
{
    public string SceneName;

    public void ButtonClick()
    {
        // SceneName must be a scene included in the build.
        SceneManager.LoadScene(SceneName);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // GetKey is true on every frame the key is held. Quit does nothing in the editor.
        if (Input.GetKey("escape"))
        {
            Application.Quit();
        }
    }
}
