/*
 * Shows a single GameObject through its own camera and lets the user orbit and zoom it. Pointer
 * input goes to an ObjectViewer, and each Update copies the viewer's rotation, field of view and
 * distance onto the camera. The camera follows the control's enable state and whether an object is
 * set, and is destroyed with the control. targetCamera must be assigned before Awake, since
 * SetObject uses it without a null check.
 */
using UnityEngine;
using Evrerel.MathLib;

/// <summary>
/// Простой контрол для просмотра и вращения объекта с помощью мыши.
/// </summary>
public class ObjectViewerControl : Evrerel.Interface.Control {
    /// <summary>
    /// Просматриваемый объект.
    /// </summary>
    public GameObject targetObject;
    /// <summary>
    /// Камера для просмотра. Должна включаться/выключаться со скриптом.
    /// </summary>
    public Camera targetCamera;
    /// <summary>
    /// Сам контроллер вращения.
    /// </summary>
    ObjectViewer viewer = new ObjectViewer();

    public override void Awake() {
        base.Awake();
        mouseControl = true;
        SetObject(targetObject);
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Enabling turns the camera on even when no object is set.
        if (targetCamera != null && !targetCamera.gameObject.activeSelf) {
            targetCamera.gameObject.SetActive(true);
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        if (targetCamera != null && targetCamera.gameObject.activeSelf) targetCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// The camera object is owned by this control and is destroyed with it.
    /// </summary>
    void OnDestroy() {
        if (targetCamera != null) {
            if (targetCamera.gameObject.activeSelf) targetCamera.gameObject.SetActive(false);
            Destroy(targetCamera.gameObject);
            targetCamera = null;
        }
    }

    public override void OnLayout() {
        // The camera draws only inside the control's clipped screen rectangle.
        targetCamera.pixelRect = Evrerel.Interface.ClippingPanel.ScreenClipping(position, size);
    }

    public int DefaultLayer {
        get {
            return LayerMask.NameToLayer("ObjectViewer");
        }
    }

    /// <summary>
    /// Задаёт объект для просмотра. Если объект - null, ничего не рисуется.
    /// </summary>
    public void SetObject(GameObject obj, double radius = 1) {
        targetObject = obj;
        
        // The camera renders only the object's layer, so the object's renderers must be on it;
        // e.g. layer 8 gives mask 256. With no object, it falls back to the "ObjectViewer" layer
        // and the camera is switched off.
        targetCamera.cullingMask = 1 << (targetObject == null ? DefaultLayer : targetObject.layer);
        targetCamera.gameObject.SetActive(targetObject != null);

        viewer.userRotation = QuaternionD.identity;
        viewer.UserTan = 1;
        viewer.baseFov = 45;


        // Distance scales with the radius so the object fits the view; e.g. radius 2 with Tan 1
        // puts the camera 3 units away.
        viewer.CameraDistance = 1.5 * radius / viewer.Tan;
        viewer.ColliderRadius = radius;



        ApplyViewer();
    }

    public void Update() {
        // Viewer state is advanced before it is applied to the camera and laid out, and
        // MouseManager.Update runs last.
        viewer.Update();
        ApplyViewer();
        Layout();
        Evrerel.Interface.MouseManager.Update();
    }

    void ApplyViewer() {
        if (targetObject == null) return;

        targetCamera.fieldOfView = (float)viewer.FieldOfView;
        QuaternionD rot = viewer.Rotation;
        targetCamera.transform.rotation = (Quaternion)rot;

        // The camera sits CameraDistance back along its own rotated view direction from the
        // object, so it always faces the object's position while orbiting.
        targetCamera.transform.position = targetObject.transform.position + (Vector3)(rot * Vector3D.back * viewer.CameraDistance);

    }

    public override void OnBegin(Vector2 pos) {
        viewer.OnBegin(pos);
    }

    public override void OnEnd() {
        viewer.OnEnd();
    }

    public override void OnMove(Vector2 pos, Vector2 deltaPos) {
        viewer.OnMove(pos, deltaPos);
    }

    public override void OnMove2(Vector2[] pos, Vector2[] deltaPos) {
        viewer.OnMove2(pos, deltaPos);
    }

    public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime) {
        // The viewer receives no deltaTime.
        viewer.OnSlide(pos, deltaPos);
    }

    public override void OnWheel(float wheel) {
        viewer.OnWheel(wheel);
    }
}
