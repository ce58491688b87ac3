using UnityEngine;
public class CallforAction : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        // Application.Quit has no effect when running inside the Unity editor, only in a built
        // player.
        if (Input.GetKeyDown(KeyCode.Escape))
        {

            Application.Quit();
        }
    }
}
