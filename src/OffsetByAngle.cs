/*
 * Rotates the object about Y through an AnimatedQuaternion started by Show or Hide, then each
 * frame applies that rotation and scrolls one material's texture to match.
 */
using System;
using Evrerel.MathLib;
using Curve = Evrerel.MathLib.Curve;
using UnityEngine;



public class OffsetByAngle : MonoBehaviour {
    public float angle = 120;
    public float animationTime = 5f;
    public int materialIndex = 1;

    AnimatedQuaternion rot = new AnimatedQuaternion();

    // Use this for initialization
    void Start() {


    }

    public void Show() {
        rot.StartAnimation(Quaternion.Euler(0, angle, 0), transform.localRotation, Curve.NonLinear, animationTime);
        rot.OnFinish = () => { };
    }
    static AnimatedQuaternion.OnFinishDelegate tl;
    public void Hide(Action action) {
        rot.StartAnimation(transform.localRotation, Quaternion.Euler(0, angle, 0), Curve.NonLinear, animationTime);
        // Hide passes the two rotations in the reverse order from Show, and the caller's action
        // runs from the OnFinish callback.
        rot.OnFinish = () => { action.Invoke(); };

    }

    // Update is called once per frame
    void Update() {
        transform.localRotation = rot.Update(Time.deltaTime);
        // Skipped when materialIndex is out of range; a Y angle of 90 degrees gives an offset of
        // -0.25.
        if (GetComponent<Renderer>().materials.Length > materialIndex)
            GetComponent<Renderer>().materials[materialIndex].mainTextureOffset = new Vector2(-transform.localRotation.eulerAngles.y / 360.0f, 0);
    }
}
