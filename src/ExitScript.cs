using UnityEngine;

public class ExitScript : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // GetKey fires every frame while held; Escape also maps to the Android back button.
        if (Input.GetKey(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    public void quitGame()
    {
        Application.Quit();
    }

}
