/*
 * Gives the user device feedback: Feedback calls Haptic when HapticAvailable approves the device,
 * and otherwise falls back to Unity's Handheld.Vibrate.
 */
using System;
using UnityEngine;

namespace Evrerel
{
    public class FeedbackEngine
    {
        public static void Feedback()
        {
            if (HapticAvailable())
            {
                Haptic();
            }
            else
            {
                Vibrate();
            }
        }

        public static void Prepare()
        {
            if (HapticAvailable())
            {
            }
        }

        public static void Vibrate()
        {
            Handheld.Vibrate();
        }

        public static void Haptic()
        {
        }

        /// <summary>
        /// Only a Device.Model string starting with one of the two prefixes returns true. Any other
        /// model makes Feedback take the vibration path.
        /// </summary>
        public static bool HapticAvailable()
        {
            // the Haptic Feedback Engine is currently limited to iPhone 7 - X
            return Device.Model.StartsWith("iPhone9") || Device.Model.StartsWith("iPhone10");
        }
    }
}
