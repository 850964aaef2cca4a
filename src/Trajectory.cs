/*
 * Samples and draws the path of one sky object as a line, keeping points in two dictionaries with
 * contiguous integer keys, where key 0 is the object's time when shown and earlier or later
 * samples take lower or higher keys. ShowTrajectory finds or creates a LineMesh under "Sky", seeds
 * key 0 and extends both ends with AddTail, whose adaptive time step keeps consecutive points near
 * a target apparent spacing. Each Update follows the object's time and a zoom-derived power-of-two
 * scale, and RefreshList resamples, trims or extends the list. Update then either regenerates the
 * mesh or only passes it new parameters; Hide fades the line out or destroys it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Lib;
using Evrerel.Space;
using Evrerel.Space.Planets.Celestia;
using Evrerel.StarWalk;

using Object = UnityEngine.Object;

public class Trajectory
{
    private LineMesh _line;
    /// <summary>
    /// Shares keys with _time; most loops assume keys run without gaps from the first key to first
    /// + Count - 1.
    /// </summary>
    private SortedDictionary<int, Vector3D> _pos;
    private SortedDictionary<int, double> _time;
    private ITrajectoryObject _obj = null;
    private bool _fixParents = false;
    
    /// <summary>
    /// Current time reported by the object's TrajectoryJD; every window is measured from it.
    /// </summary>
    private double _JD;
    /// <summary>
    /// Key of the last sample whose time is at or before _JD.
    /// </summary>
    private int _from = 0;
    private int _firstVisible = 0;
    private int _lastVisible = 0;
    
    /// <summary>
    /// Offset passed by ref to every TrajectoryPosition call; stored points are only consistent
    /// while this matches the shift they were sampled with.
    /// </summary>
    private Vector3D _trajectoryShift = Vector3D.zero;
    /// <summary>
    /// Time where AddTail stopped for step-size or distance reasons; the float.MaxValue sentinels
    /// mean no limit has been found yet.
    /// </summary>
    private double _JDmin = -float.MaxValue;
    private double _JDmax = +float.MaxValue;
    /// <summary>
    /// Power of two from Scale(); a higher value divides the spacing target by its square, so the
    /// sampling is finer.
    /// </summary>
    private int _scale = 1;
    
    private const double MinTimeStep = 1.0e-5;
    private const double MaxTimeStep = 365.0*100.0;
    private const double MinSpaceStep = 1.0e-3;
    private const double MaxSqrMagnitude = 1.7592186044416E+13;

    /// <summary>
    /// Opening progress from 0 to 1, mapped by LastVisible onto how much of the line is drawn.
    /// </summary>
    private float opened = 0f;
    private AnimatedFloat openingAnimation = new AnimatedFloat();

    private bool _selected = false;
    private bool _night = false;

    /// <summary>
    /// The result is passed as the fixParents flag to every trajectory query for the object.
    /// </summary>
    private static bool NeedToFixParents(SkyObject obj)
    {
        return obj.name == "Moon" || obj.type == SkyObjectType.Mission;
    }

    /// <summary>
    /// A zero period would collapse every window bound (period times Part) onto _JD, leaving
    /// nothing to draw.
    /// </summary>
    public static bool BadObject(SkyObject obj)
    {
        ITrajectoryObject rt = obj as ITrajectoryObject;

        return rt == null || rt.TrajectoryPeriod(NeedToFixParents(obj)) == 0;
    }

    public void Show(SkyObject obj, bool animated = true)
    {
        ShowTrajectory(obj, NeedToFixParents(obj), animated);
    }

    /// <summary>
    /// Resets all sampling state, so RefreshList calls it to rebuild whenever _JD leaves the
    /// sampled range. _obj is assigned before the null check, so a non-trajectory object clears the
    /// current one.
    /// </summary>
    public void ShowTrajectory(SkyObject obj, bool fixParents, bool animated)
    {
        _obj = obj as ITrajectoryObject;
        _fixParents = fixParents;
        
        if (_obj == null)
        {
            return;
        }

        if (_line == null)
        {
            var root = GameObject.Find("Sky");
            var name = "Trajectory " + obj.tag;
            // The line object is looked up by tag, so a matching child already under "Sky" is
            // reused rather than duplicated.
            var trj = root.transform.FindChild(name);

            if (trj == null)
            {
                var instance = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Trajectory"));
                if (instance == null)
                {
                    return;
                }
                
                instance.name = name;
                trj = instance.transform;
                trj.parent = root.transform;
            }
            
            _line = trj.GetComponent<LineMesh>();
            
            UpdateColors(SkyCore.selection.GetSelectedObject == _obj, States.IsNightMode);
        }
        
        _line.skyObject = obj;
        _line.visibleInInfo = obj.type == SkyObjectType.Mission;
        // Setting targetAlpha back to 1 cancels a fade started by Hide(true).
        _line.alpha = targetAlpha = 1f;
        
        _scale = Scale();
        _from = 0;
        _JD = _obj.TrajectoryJD();
        _JDmin = -float.MaxValue;
        _JDmax = +float.MaxValue;
        _pos = new SortedDictionary<int, Vector3D>();
        _time = new SortedDictionary<int, double>();
        _trajectoryShift = _obj.TrajectoryShift(_fixParents);
        _pos[0] = _obj.TrajectoryPosition(_JD, _fixParents, ref _trajectoryShift);
        _time[0] = _JD;

        // Grows the list backward, then forward, by up to 180 samples each; either pass stops
        // early at 0.6 of the period, at the step cap or at the distance cutoff.
        AddTail(-1, Count[2], ref _JDmin);
        AddTail(+1, Count[2], ref _JDmax);

        var p = _obj.TrajectoryPeriod(_fixParents);
        // Visible range covers 0.4 of the period each side, at most 120 samples; for a period of
        // 100 that is _JD - 40 to _JD + 40.
        _firstVisible = Math.Max(-Count[0], FindJDInList(_JD - p * Part[0]));
        _lastVisible = Math.Min(+Count[0], FindJDInList(_JD + p * Part[0]));

        if (animated)
        {
            opened = 0f;
            openingAnimation.StartAnimation(1f, 0f, Curve.Linear, 5f);
        }
        else 
        {
            opened = 1f;
        }

        _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(), _pos[0]);
        _line.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds up to count samples past the current end in the given direction, continuing the key
    /// sequence from the end that existed on entry.
    /// </summary>
    private void AddTail(int direction, int count, ref double JDlimit)
    {
        if (direction == 0 || _pos == null || _time == null)
        {
            return;
        }

        var p = _obj.TrajectoryPeriod(_fixParents);
        int first = _time.Keys.First();
        int end = first + _time.Count - 1;

        double time = _time.Count > 0 ? _time[direction >= 0 ? end : first] : _JD;
        // That end already lies beyond 0.6 of the period, so nothing is added.
        if (Math.Abs(time - _JD) > p * Part[2])
        {
            return;
        }

        Vector3D pos = _obj.TrajectoryPosition(time, _fixParents, ref _trajectoryShift);
        // In the info view the spacing is judged from the observer camera; otherwise it is judged
        // from the navigator's observer position.
        Vector3D cameraPosition = _line.visibleInInfo ? SkyCore.skyViewer.ObserverCameraPosition : SkyCore.navigator.GetObserverPosition();

        double SqrMagnitude = Vector3D.SqrDistance(ref pos, ref cameraPosition);
        // Target for the squared step-to-distance ratio: 1e-3 at scale 1, 1e-3 / 16 at scale 4.
        double SqrMinSpaceStep = MinSpaceStep / ((double)_scale * _scale);
        // deltaT persists across samples, so each search starts from the previous accepted step.
        double deltaT = MinTimeStep;
        double nextTime;
        int degrade;
        for (int i = 0; i < count; i++)
        {
            // Records whether this sample's search last shrank (-1) or grew (+1) the step; once
            // the step would change direction, the current candidate is accepted instead, which
            // stops oscillation.
            degrade = 0;

            Vector3D nextPos;
            double nextSqrMagnitude, U, ratio;
            do
            {
                // The step kept growing without reaching the spacing target, so the path barely
                // moves here; sampling stops and records the limit.
                if (deltaT > MaxTimeStep)
                {
                    JDlimit = time;
                    return;
                }

                nextTime = time + direction * deltaT;
                nextPos = _obj.TrajectoryPosition(nextTime, _fixParents, ref _trajectoryShift);
                nextSqrMagnitude = Vector3D.SqrDistance(ref pos, ref nextPos);
                if (!_line.visibleInInfo)
                {
                    // U squared over the camera distance squared is the step's squared length
                    // along the line of sight; removing 95% of it means motion toward the camera
                    // counts little, approximating on-screen spacing.
                    U = Vector3D.Dot(pos - nextPos, pos - cameraPosition);
                    nextSqrMagnitude -= 0.95 * U * U / SqrMagnitude;
                }
              
                // Squared step length over squared camera distance, roughly the squared apparent
                // angle; candidates inside 0.5 to 2 times the target are accepted.
                ratio = nextSqrMagnitude / SqrMagnitude;
                if (ratio > 2 * SqrMinSpaceStep && degrade <= 0)
                {
                    deltaT /= 1.25;
                    degrade = -1;
                }
                else if (ratio < 0.5 * SqrMinSpaceStep && degrade >= 0)
                {
                    deltaT *= 1.25;
                    degrade = +1;
                }
                else 
                {
                    pos = nextPos;
                    SqrMagnitude = Vector3D.SqrDistance(ref pos, ref cameraPosition);
                    // Sampling in either direction stops at the distance cutoff and records the
                    // limit.
                    if (SqrMagnitude > MaxSqrMagnitude)
                    {
                        JDlimit = time;
                        return; 
                    }
                    else
                    {
                        break;
                    }
                }
            } while (true);
            
            // A sample that lands past 0.6 of the period is dropped without setting JDlimit, so a
            // later call may still extend this end.
            time += direction * deltaT;
            if (Math.Abs(time - _JD) > p * Part[2])
            {
                break;
            }

            int j = direction >= 0 ? (end + 1 + i) : (first - 1 - i);
            _pos[j] = pos;
            _time[j] = time;
        }
    }

    /// <summary>
    /// Re-expresses every stored point for a new shift by adding old minus new, keeping stored
    /// points consistent with newly sampled ones.
    /// </summary>
    private void ShiftPositions(Vector3D trajectoryShift)
    {
        if (_pos.Count > 0 && _trajectoryShift != trajectoryShift)
        {
            Vector3D move = _trajectoryShift - trajectoryShift;
            _trajectoryShift = trajectoryShift;

            int firstKey = _pos.Keys.First();
            int endKey = firstKey + _pos.Count;
            for (int i = firstKey; i != endKey; ++i)
            {
                _pos[i] += move;
            }
        }
    }
    
    /// <summary>
    /// Returns true when the stored samples changed and the mesh must be rebuilt. A scale change is
    /// applied only when Random.Range(0, TrajectoryCount()) yields 0, so with N trajectories each
    /// one resamples on about one frame in N.
    /// </summary>
    private bool RefreshList(int scale, Vector3D trajectoryShift)
    {
        bool result = false;

        if (_time.Count > 0 && _scale != scale && UnityEngine.Random.Range(0, SkyCore.TrajectoryCount()) == 0)
        {
            var newPos = new SortedDictionary<int, Vector3D>();
            var newTime = new SortedDictionary<int, double>();

            Vector3D move = _trajectoryShift - trajectoryShift;

            int firstKey = _time.Keys.First();
            // Coarser: keeps every k-th sample and renumbers from 0; for example, going from scale
            // 8 to scale 2 gives k = 4, and 181 samples become 45. _from is recomputed below.
            if (scale < _scale)
            {
                int k = _scale / scale;
                int n = _time.Count / k;
                for (int j = 0, i = firstKey; j != n; ++j, i += k)
                {
                    newPos[j] = _pos[i] + move;
                    newTime[j] = _time[i];
                }
            }
            else 
            {
                // Finer: the full list would have (Count - 1) * k + 1 points, but only 150 keys on
                // each side of _from's new key are built.
                int k = scale / _scale;
                int n = _time.Count * k - k + 1;
                
                int j = (_from - firstKey) * k;
                int firstIndex = Math.Max(0, j - Count[1]);
                int endIndex = Math.Min(n, j + Count[1] + 1);
                for (int i = firstIndex; i != endIndex; ++i)
                {
                    int m = i % k;
                    int l = firstKey + i / k;
                    if (m == 0)
                    {
                        newPos[i] = _pos[l] + move;
                        newTime[i] = _time[l];
                    }
                    else 
                    {
                        // Linear time interpolation between neighbours; with k = 4 and m = 1 the
                        // new time is 3/4 of t_l plus 1/4 of t_(l+1).
                        double newJD = ((k - m) * _time[l] + m * _time[l + 1]) / k;
                        newPos[i] = _obj.TrajectoryPosition(newJD, _fixParents, ref trajectoryShift);
                        newTime[i] = newJD;
                    }
                }
            }

            _pos = newPos;
            _time = newTime;
            _scale = scale;
            _trajectoryShift = trajectoryShift;
            result = true;
        }
        
        // _JD outside the sampled times forces a full rebuild without animation.
        if (_time.Count == 0 || _JD < _time[_time.Keys.First()] || _JD > _time[_time.Keys.First() + _time.Count - 1])
        {
            ShowTrajectory(_obj as SkyObject, _fixParents, false);
            return true;
        }
        
        _from = FindJDInList(_JD);
        var p = _obj.TrajectoryPeriod(_fixParents);

        // Three nested bounds give hysteresis: an end beyond the outer bound (0.6 period or 180
        // samples) is trimmed back to the middle one (0.5 or 150), and an end inside the inner one
        // (0.4 or 120) is extended.
        var low1 = _JD - p * Part[2];
        var low2 = _JD - p * Part[1];
        var low3 = _JD - p * Part[0];

        var high1 = _JD + p * Part[0];
        var high2 = _JD + p * Part[1];
        var high3 = _JD + p * Part[2];
        
        var first1 = _from - Count[2];
        var first2 = _from - Count[1];
        var first3 = _from - Count[0];
        
        var end1 = _from + Count[0];
        var end2 = _from + Count[1];
        var end3 = _from + Count[2];

        var first = _time.Keys.First();
        var end = first + _time.Count - 1;

        if (first < first1 || _time[first] < low1)
        {
            for (int i = first; i < first2 || _time[i] < low2; ++i)
            {
                _pos.Remove(i);
                _time.Remove(i);
            }
        }
        else if (first > first3 && _time[first] > low3 && _time[first] > _JDmin)
        {
            // Shifting first means AddTail samples with the current shift, so old and new points
            // line up.
            ShiftPositions(trajectoryShift);
            AddTail(-1, Count[2], ref _JDmin);
            result = true;
        }
        
        if (end > end1 || _time[end] > high1)
        {
            for (int i = end; i > end2 || _time[i] > high2; --i)
            {
                _pos.Remove(i);
                _time.Remove(i);
            }
        }
        else if (end < end3 && _time[end] < high3 && _time[end] < _JDmax)
        {
            ShiftPositions(trajectoryShift);
            AddTail(+1, Count[2], ref _JDmax);
            result = true;
        }

        // Outside the info view the visible half-width shrinks linearly once UniversalTan falls
        // below 0.15; at 0.075 it is 0.2 of the period.
        var d = p * Part[0];
        if (!_line.visibleInInfo)
        {
            d *= Math.Min(1, SkyCore.skyViewer.UniversalTan / 0.15);
        }
        _firstVisible = Math.Max(first3, FindJDInList(_JD - d));
        _lastVisible = Math.Min(end3, FindJDInList(_JD + d));

        return result;
    }

    /// <summary>
    /// Index 0 sets the visible span, index 1 the trim target and index 2 the extension limit; Part
    /// is in fractions of the period and Count in samples.
    /// </summary>
    private double[] Part = new double[] { 0.40, 0.50, 0.60 };
    private int[] Count = {120, 150, 180};

    /// <summary>
    /// Binary search over the contiguous keys, relying on time increasing with key. It returns the
    /// key of the last sample at or before JD, clamps to the end keys, and returns 0 when the list
    /// is empty.
    /// </summary>
    private int FindJDInList(double JD)
    {
        if (_time.Count == 0)
        {
            return 0;
        }

        int first = _time.Keys.First();
        int end = first + _time.Count - 1;

        if (JD <= _time[first])
        {
            return first;
        }
        else if (JD >= _time[end])
        {
            return end;
        }
        
        while (end > first + 1)
        {
            int middle = (first + end) / 2;
            if (JD < _time[middle])
            {
               end = middle; 
            }
            else
            {
                first = middle;
            }
        }
        
        return first;
    }
    
    /// <summary>
    /// An animated hide only sets the fade target; Update calls Hide(false) once alpha reaches
    /// zero.
    /// </summary>
    public void Hide(bool animated)
    {
        targetAlpha = 0f;

        if (animated)
        {
            return;
        }
        
        if (_line != null)
        {
            _line.gameObject.SetActive(false);
            GameObject.Destroy(_line.gameObject);
            _line = null;
        }
        
        _obj = null;
        _pos = null;
        _from = _firstVisible = _lastVisible = 0;
        opened = 0f;
    }
    
    public float Alpha 
    {
        get { return _line != null ? _line.alpha : 0f; }
    }

    /// <summary>
    /// Zooming in lowers UniversalTan and raises the scale; at 0.1, 0.7071 / 0.1 + 0.5 = 7.57,
    /// truncated to 7, gives 8. Powers of two keep the scale ratios in RefreshList whole numbers.
    /// </summary>
    private int Scale()
    {
        var dist = SkyCore.skyViewer.UniversalTan;
        return Mathf.NextPowerOfTwo((int) MathEx.clamp(0.7071 / dist + 0.5, 1.0, 2.68435456E+8));
    }

    /// <summary>
    /// The first 5% of opening sweeps from _firstVisible up to _from, and the rest sweeps from
    /// _from to _lastVisible; at opened = 0.525 the end sits halfway from _from to _lastVisible.
    /// </summary>
    private int LastVisible()
    {
        const float k = 0.05f; 
        if (opened < k)
        {
            return (int)(_firstVisible + (_from - _firstVisible) * opened / k);
        }
        return (int)(_from + (_lastVisible - _from) * (opened - k) / (1 - k));
    }
    
    /// <summary>
    /// The fade and the colour changes run every frame, but resampling is skipped while time, scale
    /// and the opening animation are all unchanged.
    /// </summary>
    public void Update()
    {
        if (_obj == null || _line == null || _pos.Count == 0)
        {
            return;
        }

        MathEx.go_to(ref _line.alpha, targetAlpha, Time.deltaTime);
        if (_line.alpha == 0f && targetAlpha == 0f)
        {
            Hide(false);
            return;
        }

        if (_selected != (SkyCore.selection.GetSelectedObject == _obj) || _night != States.IsNightMode)
        {
            UpdateColors(SkyCore.selection.GetSelectedObject == _obj, States.IsNightMode);
        }

        double newJD = _obj.TrajectoryJD();
        int newScale = Scale();
        if (newJD == _JD && newScale == _scale && !openingAnimation.Processing)
        {
            return;
        }
        
        if (openingAnimation.Processing)
        {
            opened = openingAnimation.Update(Time.deltaTime);
        }

        _JD = newJD;
        Vector3D trajectoryShift = _obj.TrajectoryShift(_fixParents);
        Vector3D currentPosition = _obj.TrajectoryPosition(_JD, _fixParents, ref trajectoryShift);
        
        // A rebuilt list needs a new mesh; otherwise only the indices, the current position and
        // the shift delta are passed on.
        if (RefreshList(newScale, trajectoryShift))
        {
            _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(), currentPosition);
        }
        else 
        {
            _line.RefreshParameters(_from, _firstVisible, LastVisible(), currentPosition, _trajectoryShift - trajectoryShift);
        }
    }

    /// <summary>
    /// The cached flags let Update call this only on change; keys such as "lineSelectedColor" and
    /// "dotUnselectedColor" come from the prefixes.
    /// </summary>
    private void UpdateColors(bool selected, bool night)
    {
        _selected = selected;
        _night = night;

        string name = _selected ? "SelectedColor" : "UnselectedColor";
        
        _line.lineColor = Styles.Instance.ColorByKey("line" + name);
        _line.dotColor = Styles.Instance.ColorByKey("dot" + name);
    }
    
    private float targetAlpha = 1f;
}
