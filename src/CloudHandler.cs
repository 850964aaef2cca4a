/*
 * Passes each string given to UpdateValueForKey on to any OnUpdatedValue subscribers.
 */
using UnityEngine;
using System;

public class CloudHandler : MonoBehaviour
{
    public Action<String> OnUpdatedValue;

    public void UpdateValueForKey(string msg)
    {
        if (OnUpdatedValue != null)
        {
            OnUpdatedValue(msg);
        }
    }
}
