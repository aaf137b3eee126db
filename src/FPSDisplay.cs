/*
 * Draws a smoothed frame time and frame rate label near the top-right of the screen. Update keeps
 * a running average that OnGUI reads on each GUI pass.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()
    {
        // Moves the average 10% toward the latest frame time, so 0.020 followed by a 0.030 frame
        // gives 0.021.
        deltaTime += (Time.deltaTime / Time.timeScale - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int width = Screen.width, height = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(width - 150, 10, width, 100);
        style.alignment = TextAnchor.UpperLeft;
        // Integer math, so a screen 1080 pixels high gives 2160 / 100 = 21.
        style.fontSize = height * 2 / 100;
        style.normal.textColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
        GUI.Label(rect, text, style);
    }
}
