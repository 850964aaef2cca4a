/*
 * Drives a loading-screen camera. Each frame it fits an orthographic camera to the screen in
 * pixels, sizes and lays out the message, and advances a one-shot timer set through ResetTimer,
 * which invokes its action once after the given seconds of real time.
 */
using System;
using UnityEngine;
using UnityEngine.Extensions;
using Evrerel.Interface;

public class LoadingCamera : Control
{
    #region Editor Connected Components

    public Control splashImage;

    #endregion

   #region Private Components

    private Camera loadingCamera;
    
    #endregion

    #region Public

    public SpriteText message;
    private Action timerAction;
    private float timer = 0f;
    private float timerBorder;
    
    #endregion
    
    #region MonoBehaviour Methods

    void Start()
    {
    }

    public void ShowMessage()
    {
        message.SetActive(true);
        message.SetExpectedWidth(Mathf.Min(Screen.width, Screen.height) / PixelScale - message.BorderMin.x - message.BorderMax.x);
        Layout();
    }
    
    void Update()
    {
        if (null == loadingCamera)
        {
            // The camera is fetched on the first frame and cached.
            loadingCamera = GetComponent<Camera>();
        }
        
        // Orthographic size is half the view height in world units, and this is integer division,
        // so a 1080-pixel screen gives 540 and one unit matches one pixel.
        loadingCamera.orthographicSize = Screen.height / 2;
        loadingCamera.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
        // Width is the shorter screen side in layout units minus both borders: 1920x1080 at
        // PixelScale 2 with 10-unit borders gives 540 - 20 = 520.
        message.SetExpectedWidth(Mathf.Min(Screen.width, Screen.height) / PixelScale - message.BorderMin.x - message.BorderMax.x);

        Layout();
        UpdateTimer();
    }

    public void ResetTimer(Action action, float seconds)
    {
        timerAction = action;
        timerBorder = seconds;
        timer = 0f;
        // Clearing lastTime makes the first update after a reset add zero, so time before the
        // reset never counts.
        lastTime = 0f;
    }

    private float lastTime = 0f;

    private void UpdateTimer()
    {
        if (timerAction == null) { return; }
        
        // Real time keeps advancing regardless of Time.timeScale.
        var time = Time.realtimeSinceStartup;
        float deltaTime = lastTime == 0f ? 0f : time - lastTime;
        timer += deltaTime;
        lastTime = time;
        // The action is cleared after it fires, so it runs once per reset.
        if (timer > timerBorder) { timerAction.Raise(); timerAction = null; }
    }
    #endregion
}
