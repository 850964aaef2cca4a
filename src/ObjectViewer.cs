/*
 * Controls an orbit camera that looks at a sphere of radius ColliderRadius placed CameraDistance
 * in front of it. Input handlers only record touch state, finger positions, deltas and a target
 * zoom (targetTan). Update runs every frame and turns that state into motion. It eases userTan
 * toward a softly clamped targetTan. It turns drags into rotation, either around a fixed Axis with
 * vertical limits or as a free trackball. It keeps released motion going and lets it die away. It
 * also advances zoom and rotation animations, which block input while they run. Rotation is
 * userRotation applied after baseRotation, and Tan combines baseFov in degrees with userTan.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;

public class ObjectViewer
{    
    public double baseFov = 45.0;
    
    // User adjusted Tan of half FoV angle (Tan(FoV/2)).
    private double userTan = 1.0f;
    public Evrerel.MathLib.QuaternionD baseRotation = QuaternionD.identity; // rotation before user adjusting
    public Evrerel.MathLib.QuaternionD userRotation = QuaternionD.identity; // rotation after user adjusting
    
    // rotation speed multiplier after object released
    public double speedDecrease = 0.9;
    
    // distance from camera to object center
    public double CameraDistance = 5.0;
    
    // radius of collider
    public double ColliderRadius = 1.0f;

    // angular velocity of camera in the time of object selected and released
    public double baseSpeed; // per frame for current frame
    
    // these three varibales defines current state
    private AnimatedDouble animatedZoom = new AnimatedDouble();
    /// <summary>
    /// Animates userRotation, not the full Rotation.
    /// </summary>
    private AnimatedQuaternionD animatedRotation = new AnimatedQuaternionD();
    private bool touched = false;
    
    // this is needed for setting zoom animation
    private double targetTan = 1.0f;
    /// <summary>
    /// Scales screen offsets in sphere hit tests. It stays 1 when a touch starts on the sphere, and
    /// otherwise shrinks so the touch lands on the sphere's outline.
    /// </summary>
    private double mouseCoef = 1.0f;
    
    // fixed rotation axis, null - free rotation
    public Evrerel.MathLib.Vector3D? Axis = null;

    // mouse delta after released
    private Evrerel.MathLib.Vector3D mousePos = Evrerel.MathLib.Vector3D.zero;
    /// <summary>
    /// Holds the latest drag delta. Update consumes it each frame.
    /// </summary>
    private Evrerel.MathLib.Vector3D mouseDelta = Evrerel.MathLib.Vector3D.zero;
    
    /// <summary>
    /// Holds the remaining horizontal (x) and vertical (y) angles for axis mode, drained by
    /// RubberStep each frame.
    /// </summary>
    private Evrerel.MathLib.Vector3D deltaAngle = Evrerel.MathLib.Vector3D.zero;
    /// <summary>
    /// Holds pending free-mode rotation, including motion that continues after release.
    /// </summary>
    private Evrerel.MathLib.QuaternionD deltaRotation = Evrerel.MathLib.QuaternionD.identity;
    
    public double? MinCameraLift = null; // in radian, null - no limit
    
    /// <summary>
    /// This fraction of pending motion or zoom is applied per frame at normal frame rates.
    /// </summary>
    private const double RubberStep = 0.2;
    /// <summary>
    /// Both angles are in radians; they clamp the hit-point height used for horizontal damping and
    /// the vertical rotation range.
    /// </summary>
    private const double RubberRotationMaxAngle = 1.5393804002589986;
    private const double MaxVerticalRotationAngle = 1.5393804002589986;
    public double MinUserTan = 0.25;
    public double MaxUserTan = 2.5;
    
    /// <summary>
    /// Tan(baseFov / 2) * userTan
    /// </summary>
    public double Tan
    {
        get
        {
            // With baseFov 45 and userTan 1, this gives tan(22.5°) ≈ 0.414.
            return System.Math.Tan(baseFov / 2 * (System.Math.PI / 180.0)) * userTan;
        }
    }

    /// <summary>
    /// Current field of view in degrees.
    /// </summary>
    public double FieldOfView
    {
        get
        {
            // With userTan 2, Tan is about 0.828, and atan of that times 2 is about 79.2 degrees.
            return System.Math.Atan(Tan) * 2.0 * (180.0 / System.Math.PI);
        }
    }
    
    /// <summary>
    /// Value of Tan(FieldOfView / 2) defined by user and touch.
    /// </summary>
    public double UserTan
    {
       get
       {
           return userTan;
       }
       set
       {
           // Setting targetTan as well stops Update's smoothing from easing userTan back to an old
           // target.
           userTan = targetTan = value;
       }
    }
    
    // horisontal TAN
    private double ScreenTan
    {
        get
        {
            // On a landscape screen the tangent is scaled by height/width; at 2000x1000, 0.414
            // becomes 0.207.
            if(Screen.width > Screen.height)
            {
                return Tan * Screen.height / (double)Screen.width;
            }
            else
            {
                return Tan;
            }
        }
    }
    
    public Evrerel.MathLib.QuaternionD Rotation
    {
        get
        {
            return userRotation * baseRotation;
        }
    }
    
    public void AnimatedRotation(Evrerel.MathLib.QuaternionD rotation, float time)
    {
        // Converts the wanted full rotation into a userRotation target, so that
        // userRotation*baseRotation equals rotation, and animates from the current userRotation.
        animatedRotation.StartAnimation(rotation * QuaternionD.Inverse(baseRotation), userRotation, Curve.NonLinear, time);
    }

    public void AnimatedZoom(double tan, float time, System.Action onFinish) 
    {
        // Widening the user zoom range keeps Update's clamping from pulling userTan away from the
        // target once the animation ends.
        this.MaxUserTan = System.Math.Max(tan, this.MaxUserTan);
        this.MinUserTan = System.Math.Min(tan, this.MinUserTan);
        targetTan = tan;
        // Replaces any earlier finish handler, and a null onFinish is allowed.
        animatedZoom.OnFinish = () => {            
            if(onFinish != null) onFinish();
        };
        animatedZoom.StartAnimation(tan, userTan, Curve.NonLinear, time);
    }

    public void AnimatedRotationAndZoom(Evrerel.MathLib.QuaternionD rotation, double tan, float time, System.Action onFinish)
    {
        AnimatedRotation(rotation, time);
        AnimatedZoom(tan, time, onFinish);
    }
    
    public void AnimatedReset(bool withRotation, System.Action onFinish)
    {
        // Clears leftover drag motion so it does not fight the reset animation.
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;
        
        float time = CalcTime(1.0);
        if(withRotation)
        {
            // The longer of the zoom and rotation times is used, and userRotation returns to
            // identity, leaving only baseRotation.
            time = Mathf.Max(time, CalcTime(baseRotation));
            animatedRotation.StartAnimation(QuaternionD.identity, userRotation, Curve.NonLinear, time);
        }
        AnimatedZoom(1.0, time, onFinish);
    }

    public float CalcTime(QuaternionD rot)
    {
        // Time is the square root of the angle to the current Rotation as a share of π; an angle
        // of π/4 gives 0.5.
        return (float)System.Math.Sqrt(MathEx.toPI(Evrerel.MathLib.QuaternionD.Angle(rot, Rotation)) / System.Math.PI);
    }

    public float CalcTime(double tan)
    {
        // Only the term matching the zoom direction is positive, and each divisor is at least 0.5.
        // With userTan 2, tan 1 and MaxUserTan 2.5, this is sqrt(1/1.5) ≈ 0.82.
        return (float)System.Math.Sqrt(System.Math.Max(
            (userTan - tan) / System.Math.Max(0.5, MaxUserTan - tan),
            (tan - userTan) / System.Math.Max(0.5, tan - MinUserTan)
        ));
    }

    public float CalcTime(QuaternionD rot, double tan)
    {
        return Mathf.Max(CalcTime(rot), CalcTime(tan));
    }

    public void StopAnimation()
    {
        animatedZoom.StopAnimation();
        animatedRotation.StopAnimation();
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;
        // Makes the target equal the current zoom, so smoothing adds no further zoom.
        targetTan = userTan;
    }

    public void OnBegin(Vector2 pos)
    {
        touched = true;
        mouseCoef = 1.0;

        mousePos = (Vector3D)pos;
        mouseDelta = deltaAngle = Vector3D.zero;
        deltaRotation = QuaternionD.identity;
        
        Vector3D myRet = Vector3D.zero;
        // On a miss, myRet lies on the plane through the sphere center. len_ is the outline's
        // radius on that plane (radius 1 at distance 5 gives ≈1.02), so mouseCoef maps the touch
        // onto the outline.
        if(HitTestOnSphere((Vector3D)pos, out myRet, mouseCoef) == false)
        {
            double len = Vector3D.Distance(myRet, Vector3D.forward * CameraDistance);
            double len_ = CameraDistance * System.Math.Tan(System.Math.Asin(ColliderRadius / CameraDistance));
            mouseCoef = len_ / len;
        }
    }

    public void OnEnd()
    {
        touched = false;
    }

    public void OnMove(Vector2 pos, Vector2 deltaPos)
    {
        // Drags are ignored while a rotation animation runs.
        if(animatedRotation.Processing) return;
      
        mousePos = new Vector3D((double)pos.x, (double)pos.y, 1.0f);
        mouseDelta = (Vector3D)deltaPos;
    }

    public void OnSlide(Vector2 pos, Vector2 deltaPos)
    {
        if(animatedRotation.Processing) return;
      
        mousePos = new Vector3D((double)pos.x, (double)pos.y, 1.0f);
        mouseDelta = (Vector3D)deltaPos;
    }

    public static double MaxGoodTan(double tan, double baseFov)
    {
        var startTan = System.Math.Tan(SkyViewerScript.MaxFov / 2 * (System.Math.PI / 180.0));
        var currentTan = System.Math.Tan(baseFov * (System.Math.PI / 180.0) / 2.0);
        
        // The tangent is kept between 1 and twice the ratio of the MaxFov tangent to the baseFov
        // tangent.
        return Evrerel.MathLib.MathEx.clamp(tan, 1.0, 2.0 * startTan / currentTan);
    }

    public static double ClampedTan(double tan, double min, double max)
    {
        // Inside min..max the value comes back unchanged. Beyond the range it is pulled back
        // softly: with min 0.25 and max 2.5, 5 becomes 3.75 and 0.1 becomes about 0.156. The final
        // clamp keeps the result within min/2..max*2.
        double clampval = Evrerel.MathLib.MathEx.clamp(tan, min, max);
        if(tan == clampval)
            return tan;
        
        double rawExp = (tan / clampval - 1.0);
        double absRawExp = System.Math.Abs(rawExp) ;
        double exp = absRawExp / (absRawExp + 1.0);
        
        double resExp = clampval * (1.0 + System.Math.Sign(rawExp)*exp);
        return Evrerel.MathLib.MathEx.clamp(resExp, min / 2.0, max * 2.0);
    }
    
    public void OnMove2(Vector2[] pos, Vector2[] deltaPos)
    {
        // zooming
        if(animatedZoom.Processing == false)
        {           
            double t = ScreenTan;
            
            // newDist is the angle between the fingers' previous positions and oldDist the angle
            // between their current ones. Spreading the fingers from 0.1 to 0.2 rad halves
            // targetTan, which zooms in.
            var newDist = Vector3D.Angle(
                MathEx.ScreenToWorldPoint(
                    (Vector3D)(pos[0] - deltaPos[0]), 
                    QuaternionD.identity, t), 
                MathEx.ScreenToWorldPoint(
                    (Vector3D)(pos[1] - deltaPos[1]), 
                    QuaternionD.identity, t));
            
            var oldDist = Vector3D.Angle(
                MathEx.ScreenToWorldPoint(
                    (Vector3D)pos[0], 
                    QuaternionD.identity, t), 
                MathEx.ScreenToWorldPoint(
                    (Vector3D)pos[1], 
                    QuaternionD.identity, t));
            
            // Skipped when both fingers sit on one point, which would divide by zero.
            if(oldDist > 0)
                targetTan *= newDist / oldDist;        
        }

        // dragging
        if(animatedRotation.Processing == false)
        {
            // In free mode the twist between the previous and current finger-to-finger directions
            // is added to the pending rotation.
            if(Axis.HasValue == false)
            {    
                // cotton view
                var q = QuaternionD.FromToRotation(
                    Rotation * (Vector3D)(pos[0] - pos[1]).normalized, 
                    Rotation * (Vector3D)(pos[0] - deltaPos[0] - pos[1] + deltaPos[1]).normalized);
                deltaRotation = q * deltaRotation;
            }
        }
    }

    public void OnWheel(float wheel) 
    {
        if(animatedZoom.Processing == false)
        {
            // Each wheel unit halves targetTan (zoom in), and -1 doubles it.
            targetTan *= Mathf.Pow(2.0f, -wheel);
        }
    }

    // returns vector to point on model
    private bool HitTestOnSphere(Evrerel.MathLib.Vector3D pos, out Evrerel.MathLib.Vector3D ret, double scaleCoef)
    {
        // The screen point is taken relative to the center and scaled, then turned into a view ray
        // whose point is moved to depth CameraDistance. The code then solves where that ray meets
        // the sphere centered at (0,0,CameraDistance).
        var posd = pos - new Evrerel.MathLib.Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0.0);
        posd *= scaleCoef;

        var p2 = MathEx.ScreenCenteredToWorldPoint(posd, Evrerel.MathLib.QuaternionD.identity, ScreenTan);
        p2 *= (CameraDistance) / p2.z;
        var p2len = p2.x * p2.x + p2.y * p2.y;
        
        var obbr = ColliderRadius;
        var obbr2 = obbr * obbr;
        var d = (CameraDistance);
        var d2 = d * d;
        var disc = obbr2 * (d2 + p2len) - p2len * d2;
        if (disc >= 0) 
        {
            // This picks the nearer root. At the screen center, with distance 5 and radius 1, q is
            // 0.8, giving depth 4 on the front surface.
            var q = (d2 - System.Math.Sqrt(disc)) / (d2 + p2len);
            ret = p2 * q;
            return true;
        }
        // On a miss the result is the ray's point on the plane through the sphere center, which
        // OnBegin relies on.
        ret = p2;
        return false;
    }
    
    public bool ScreenToVertex(Evrerel.MathLib.Vector3D pos, out Evrerel.MathLib.Vector3D ret)
    {
        if(HitTestOnSphere(pos, out ret, 1.0f))
        {
            // Returns the hit point relative to the sphere center, rotated by Rotation.
            ret = Rotation * (ret - Evrerel.MathLib.Vector3D.forward * CameraDistance);
            return true;
        }
        else
        {
            return false;
        }
    }
    
    private bool ScreenMoveToSphere(Evrerel.MathLib.Vector3D pos, Evrerel.MathLib.Vector3D delta, 
        ref Evrerel.MathLib.Vector3D v1, ref Evrerel.MathLib.Vector3D v2)
    {        
        // check cursor should be moved to center
        if(Axis.HasValue == false)
        {            
            // In free mode the cursor is moved onto the line through the screen center along the
            // drag direction, keeping its distance from the center.
            var center = new Evrerel.MathLib.Vector3D(Screen.width / 2.0, Screen.height / 2.0, 0.0);
            var deltaNorm = delta.normalized;
            var op = deltaNorm * Vector3D.Dot(deltaNorm, pos - center);
            pos = center + op.normalized * Vector3D.Distance(ref pos, ref center);
        }
        
        var add = (Evrerel.MathLib.Vector3D.forward * this.CameraDistance);
        Evrerel.MathLib.Vector3D ret1 = Vector3D.back;
        Evrerel.MathLib.Vector3D ret2 = Vector3D.back;
        
        // The first try uses mouseCoef. If either point misses, a second try uses scale k. If that
        // fails too, v1 and v2 keep the caller's values.
        if(HitTestOnSphere(pos, out ret1, mouseCoef) 
            && HitTestOnSphere(pos - delta, out ret2, mouseCoef))
        {
            // These are directions from the sphere center to the previous and current hit points.
            v1 = (ret1 - add).normalized;
            v2 = (ret2 - add).normalized;
            return true;
        }
        else
        {
            var angle = System.Math.Asin(MathEx.clamp01(this.ColliderRadius / this.CameraDistance));
            var k = System.Math.Tan(angle) / (this.Tan * System.Math.Max(Screen.width, Screen.height) / Screen.height);
            if(HitTestOnSphere(pos, out ret1, k) 
                && HitTestOnSphere(pos - delta, out ret2, k))
            {
                v1 = (ret1 - add).normalized;
                v2 = (ret2 - add).normalized;
                return true;
            }  
        }
        return false;
    }

    public void Update()
    {
        var deltaTime = Time.deltaTime;
        if(animatedZoom.Processing)
        {
            userTan = animatedZoom.Update(deltaTime);
        }

        // smoothing
        var tmp = Math.Min(1.0, RubberStep * Math.Max(1, deltaTime * 50.0f));
        
        // The blend tmp is 0.2 for frames of 0.02 s or less and grows with longer frames; a 0.1 s
        // frame gives 1, the cap.
        if(animatedZoom.Processing == false)
        {
            double ut = ClampedTan(targetTan, MinUserTan, MaxUserTan);
            userTan = (1.0f - tmp) * userTan + ut * tmp;
            if(touched == false)
            {
                // Only when not touched does the target itself relax into the hard range, so zoom
                // pushed past the range springs back after release.
                targetTan = (1.0f - tmp) * targetTan + MathEx.clamp(targetTan, MinUserTan, MaxUserTan) * tmp;
            }
        }
        
        // vertical (element on yaw axis) 
        var deltaRot = Evrerel.MathLib.QuaternionD.identity;
        if(Axis.HasValue && animatedRotation.Processing == false)
        {
            var angleAxis = Axis.Value;
            // Builds a frame whose up direction is Axis; horizontal angles are measured about Axis
            // in that frame.
            var rotAxis = angleAxis.orthogonal.normalized;
                
            var angleQuaternion = Evrerel.MathLib.QuaternionD.LookRotation(rotAxis, angleAxis);
            
            var liftOverHorisont = MathEx.RotationLiftOverHorizont(Rotation, angleQuaternion);
            
            double angleV, angleH;
            
            if(touched)
            {
                var v1 = Vector3D.back;
                var v2 = Vector3D.back;
                ScreenMoveToSphere(mousePos, mouseDelta, ref v1, ref v2);
                
                // The vertical angle is the change in elevation between the two hit directions.
                angleV = System.Math.Asin(v1.y) - System.Math.Asin(v2.y);
                
                var angleRot = QuaternionD.Inverse(angleQuaternion) * Rotation;
                
                var vv1 = angleRot * v1; 
                var vv2 = angleRot * v2;
                
                // horisontal
                angleH = MathEx.toPI(System.Math.Atan2(vv2.x, vv2.z) - System.Math.Atan2(vv1.x, vv1.z));
                // Horizontal motion is damped as hit points near the top or bottom limit, and more
                // so at small userTan; the factor is clamped to 0..1.
                var rubb = (System.Math.Sin(RubberRotationMaxAngle) - System.Math.Max(System.Math.Abs(vv1.y), System.Math.Abs(vv2.y))) * 10.0 / this.userTan;
                
                angleH *= MathEx.clamp01(rubb);
            }
            else
            {
                // After release, 0.2*0.9 = 18% of the remaining angle is added back, so the motion
                // continues and dies away.
                angleV = this.deltaAngle.y * RubberStep * this.speedDecrease;
                angleH = this.deltaAngle.x * RubberStep * this.speedDecrease;
            }
            
            this.deltaAngle.x = MathEx.toPI(this.deltaAngle.x + angleH);
            
            // MinCameraLift, clamped into ±MaxVerticalRotationAngle, sets the upper vertical
            // bound; with no MinCameraLift, MaxVerticalRotationAngle is the bound.
            double maxCameraLift = this.MinCameraLift.HasValue
                ? MathEx.clamp(this.MinCameraLift.Value, -MaxVerticalRotationAngle, MaxVerticalRotationAngle)
                : MaxVerticalRotationAngle;

            // Limits shifted by liftOverHorisont keep the camera's lift within the vertical
            // bounds.
            this.deltaAngle.y = MathEx.clamp(this.deltaAngle.y + angleV, 
                -MaxVerticalRotationAngle - liftOverHorisont,
                 maxCameraLift - liftOverHorisont);
            var deltaAngle = this.deltaAngle;
            // Above a threshold of FieldOfView*0.0005 degrees (≈0.00039 rad at 45°), 20% is
            // applied now and 80% kept. Below it, all of the remainder is applied and cleared.
            if(deltaAngle.magnitude > FieldOfView*0.0005*(Math.PI/180.0))
            {
                deltaAngle = this.deltaAngle * RubberStep;
                this.deltaAngle = this.deltaAngle - deltaAngle;
            }
            else
            {
                this.deltaAngle = Evrerel.MathLib.Vector3D.zero;
            }
            
            // apply quaternions in reverse order
            var qh = Evrerel.MathLib.QuaternionD.AngleAxis(deltaAngle.x, angleAxis);
            // The vertical turn is about the current Rotation's left axis.
            var qv = Evrerel.MathLib.QuaternionD.AngleAxis(deltaAngle.y, Rotation * Evrerel.MathLib.Vector3D.left);
            
            deltaRot = qh * qv;
        }
        else
        {        
            var qt = QuaternionD.identity;
            if(touched)
            {
                var v1 = Vector3D.back;
                var v2 = Vector3D.back;
                ScreenMoveToSphere(mousePos, mouseDelta, ref v1, ref v2);
                // While touched, this rotates the previous hit direction onto the current one in
                // world space.
                qt = QuaternionD.FromToRotation(
                    Rotation * v1, 
                    Rotation * v2);
            }
            else
            {
                // After release, 18% of the pending rotation is added again as continuing motion.
                qt = QuaternionD.Slerp(
                    QuaternionD.identity, 
                    deltaRotation,  
                    RubberStep * this.speedDecrease);
            }
            
            deltaRotation = qt * deltaRotation;
            
            double qAngle = 0.0;
            Evrerel.MathLib.Vector3D qAxis = Vector3D.up;
            
            deltaRotation.GetAxisAngle(out qAxis, out qAngle);
            
            // A fraction tmp of the pending rotation is applied this frame and the rest is kept.
            // Below 0.001*π/2 radians the whole remainder is applied and cleared.
            if(qAngle > 0.001*Math.PI/2)
            {
                deltaRot = QuaternionD.AngleAxis(qAngle * tmp, qAxis);
                deltaRotation = QuaternionD.AngleAxis(qAngle * (1.0 - tmp), qAxis);
            }
            else
            {
                deltaRot = deltaRotation;
                deltaRotation = QuaternionD.identity;
            }
        }
        
        // applying zoom rotation
        if(animatedRotation.Processing)
        {            
            // deltaRot is folded into animatedRotation.src, so user input still shapes the
            // interpolated userRotation.
            animatedRotation.src = deltaRot * animatedRotation.src;
            userRotation = animatedRotation.Update(deltaTime);
        }
        else
        {
            userRotation = deltaRot * userRotation;
        }
        
        // The delta is consumed here so it is not applied again next frame.
        mouseDelta = Evrerel.MathLib.Vector3D.zero;

        // When released, the view turns by baseSpeed*deltaTime about Axis, or about Rotation's up
        // direction if there is no Axis.
        if(!touched && baseSpeed != 0) {
            var axis = Axis.HasValue ? Axis.Value : Rotation * Vector3D.up;  
            userRotation = Evrerel.MathLib.QuaternionD.AngleAxis(baseSpeed * deltaTime, axis) * userRotation;
        }
    }


}
