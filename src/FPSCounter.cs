using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FPSCounter : MonoBehaviour
{
    public Text text;


    private float deltaTime = 0.0f;
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Exponential smoothing that gives each new frame 10% weight. At a steady 60 fps it
        // settles near 0.0167 s and shows "16.7 ms (60 fps)".
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        text.text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
    }
}
