/*
 * Draws an immediate-mode GUI with three sliders for duration, ISO and bias, scaled twice around
 * the screen centre and grouped in a centred rectangle half the screen's size; each draw also sets
 * a static flag.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class CameraUI : MonoBehaviour
{
    public static bool CameraGUIOn = false;
    public float durationValue = 0.0001f;
    public float ISOValue = 100f;
    public float BiasValue = 0f;
    void OnGUI()   
    {   

       // GUI scaling
		GUIUtility.ScaleAroundPivot(Vector2.one * 2f, new Vector2(Screen.width / 2, Screen.height / 2));

        GUI.BeginGroup(new Rect(Screen.width/4, Screen.height/4, Screen.width/2, Screen.height/2));

        GUI.Label(new Rect(0, 0, Screen.width / 2, 20), "Duration " + durationValue.ToString());
        // The slider moves the square root of the duration over 0.01–0.5 and the next line squares
        // it back, so duration spans 0.0001 to 0.25 with finer steps at the low end; e.g. slider
        // 0.1 stores 0.01.
        float newValue = GUI.HorizontalSlider(new Rect(0, 20, Screen.width / 2, 20), Mathf.Sqrt(durationValue), 0.01f, 0.5f);
        durationValue = newValue * newValue;

        GUI.Label(new Rect(0, 40, Screen.width / 2, 20), "ISO " + ISOValue.ToString());
        ISOValue = GUI.HorizontalSlider(new Rect(0, 60, Screen.width / 2, 20), ISOValue, 100f, 1800f);

        GUI.Label(new Rect(0, 80, Screen.width / 2, 20), "Bias " + BiasValue.ToString());
        BiasValue = GUI.HorizontalSlider(new Rect(0, 100, Screen.width / 2, 20), BiasValue, -2f, 2f);

        GUI.EndGroup();

		CameraGUIOn = true;
    }   
}
