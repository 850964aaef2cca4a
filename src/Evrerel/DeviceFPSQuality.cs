/*
 * Estimates the frame rate from a sliding window of filtered frame times. While the target frame
 * rate is 60, it moves Device.DynamicQuality up or down one step at a time, within 0 to 10. Start
 * sets level 6, and each Update first samples the frame time and then adjusts the level. A
 * non-negative testQuality replaces the automatic adjustment with that fixed level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel
{
    public class DeviceFPSQuality : MonoBehaviour
    {
        /// <summary>
        /// Any negative value turns on automatic adjustment; zero or above pins the quality level
        /// to this number every frame.
        /// </summary>
        public int testQuality = -1;

        double FPS = 0;
        Queue<double> dts = new Queue<double>();
        double prevdt;

        void Start()
        {
            Device.DynamicQuality = 6;
        }

        void Update()
        {
            // prevdt starts at 0, so the first frame is always skipped. A frame is also skipped
            // when its time is not between 0.6 and 1.6 times the previous frame's time, for
            // example 0.05 s after 0.016 s.
            double dt = Time.deltaTime;
            // Фильтруем кадры: небольшой выброс мы пропускаем, большой - считаем глюком.
            if (dt > 0 && dt < 50 && prevdt != 0 && dt / prevdt > 0.6f && dt / prevdt < 1.6f)
            {
                dts.Enqueue(dt);
                // The average is taken over 20 samples and then the oldest is dropped, so every
                // later accepted frame refreshes it. A mean of 0.016 s gives FPS 62.5.
                if (dts.Count >= 20)
                {
                    FPS = 1 / dts.Average();
                    dts.Dequeue();
                }
            }
            prevdt = dt;

            if (testQuality >= 0)
            {
                Device.DynamicQuality = testQuality;
            }
            else
            {
                if (FPS != 0)
                {
                    if (Application.targetFrameRate == 60)
                    {
                        if (FPS > 55 && Device.DynamicQuality < 10)
                        {
                            Device.DynamicQuality += 1;
                            Debug.Log("DynamicQuality more = " + Device.DynamicQuality);
                            // Resetting the window and FPS means the next step waits for 20 fresh
                            // accepted frames measured at the new level.
                            dts.Clear();
                            FPS = 0;
                        }
                        else if (FPS < 15 && Device.DynamicQuality > 0)
                        {
                            Device.DynamicQuality -= 1;
                            Debug.Log("DynamicQuality less = " + Device.DynamicQuality);
                            dts.Clear();
                            FPS = 0;
                        }
                    }
                }
            }
        }
    }
}
