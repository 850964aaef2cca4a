/*
 * Draws an orbit trail for one object by sampling its positions over time into two parallel
 * deques, a past tail and a future tail around the current Julian date, and passes them to a
 * LineMesh. ShowTrajectory binds the object and viewer, finds or creates the mesh object, samples
 * both tails and starts the appearing animation. Update then runs each frame: it advances the
 * fades, trims or extends the samples in RefreshList, and either rebuilds the mesh or only moves
 * its indices. Sample spacing follows the object's speed and a power-of-two scale.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel
{
    namespace Sky
    {
        public class Trajectory
        {
            ITrajectoryObject _obj; //объект, для которого строим
            IViewer _viewer;
            string _name; //LineMesh._name
            LineMesh _line;
            static public string FolderPath = "Sky/Trajectories";
            static public bool AppearingViaAlpha = true;

            public ITrajectoryObject TrajectoryObject
            {
                get { return _obj; }
            }

            public IViewer Viewer
            {
                get { return _viewer; }
            }

            /// <summary>
            /// _time[i] is the date of _pos[i], and the two deques are always changed together.
            /// </summary>
            IndexedDeque<Vector3D> _pos; //точки по орбите 
            IndexedDeque<double> _time; //время этих точек
            double _JD; //ТВ
            /// <summary>
            /// _from, _firstVisible and _lastVisible are deque indices in the FirstIndex..LastIndex
            /// range, not offsets from the first element.
            /// </summary>
            int _from; //номер в списке текущей точки
            int _firstVisible; //индекс первой точки видимой части траектории
            int _lastVisible; //индекс последней точки видимой части траектории
            static public double MaxPeriod = 1e7; //потому что time.tooday min != 0

            /// <summary>
            /// These margins add an extra fraction of a period beyond each visible tail, so small
            /// date changes can be served from existing samples.
            /// </summary>
            const double pastMarge = 0.1;
            const double futureMarge = 0.1;
            const int partition = 400;
            const double alphaMin = 0.17453292519943295;

            /// <summary>
            /// Element 0 holds the visible fraction of a period and element 1 adds the margin; each
            /// count array holds the same fractions times partition, truncated.
            /// </summary>
            double[] _pastPart;
            double[] _futurePart;
            int[] _pastCount;
            int[] _futureCount;

            double _scale = 1; //до какой "кратности" был увеличен размер объекта
            SolarOrbit _orbit;
            BaseSolarObject _parent;
            public Trajectory(string name, double pastTail)
            {
                _name = name;
                // Example: with pastTail 0.5, _pastPart and _futurePart are both {0.5, 0.6}, and
                // both count arrays are {200, 240}.
                _pastPart = new double[] { pastTail, pastTail + pastMarge }; 
                _futurePart = new double[] { 1 - pastTail, 1 - pastTail + futureMarge }; 
                _pastCount = new int[] { (int)(_pastPart[0] * partition), (int)(_pastPart[1] * partition) };
                _futureCount = new int[] { (int)(_futurePart[0] * partition), (int)(_futurePart[1] * partition) }; 
            }

            static public double MaxSize = 100e6; //чтобы не тормозили слишком большие орбиты

            public void ShowTrajectory(ITrajectoryObject obj, IViewer viewer, bool animated)
            {
                _obj = obj;
                _viewer = viewer;
                if (_obj == null)
                    return;
                // The mesh object is first looked up by name under FolderPath, so repeated calls
                // reuse one child per name.
                if (_line == null)
                {
                    GameObject parent = GameObject.Find(FolderPath);
                    Transform myTransform = parent.transform.Find(_name);
                    if (myTransform == null) //make a new one
                    {
                      GameObject gameObject  = Object.Instantiate(Resources.Load("Prefabs/Trajectory")) as GameObject;
                        if (gameObject == null)
                            return;
                        gameObject.name = _name;
                        myTransform = gameObject.transform;
                        myTransform.parent = parent.transform;
                    }
                    _line = myTransform.GetComponent<LineMesh>();
                    _line.alpha = _viewer.TrajectoryAlpha(_obj);
                }
                _line.trajectoryObject = obj;
                _line.viewer = viewer;

                // _scale must be set before AddTail, which derives its step size from it. _orbit
                // must be set before SetFromFirstLast, whose TimeBack and TimeForward read it.
                _JD = TimeManager.Instance.JD + _obj.TrajectoryTimeShift;
                _pos = new IndexedDeque<Vector3D>();
                _time = new IndexedDeque<double>();

                _scale = Scale();

                _orbit = _obj.TrajectoryOrbit(_JD);
                _parent = _obj.TrajectoryParent;

                _orbitFade = 1;

                AddTail(-1, _pastCount[1]);
                AddTail(1, _futureCount[1]);
                
                SetFromFirstLast(_obj.TrajectoryPeriod(_JD));
                // Animated showing either fades alpha in with the whole line drawn, or keeps alpha
                // and grows the line through openingAnimation.
                if (animated)
                {
                    alphaAnimation.OnFinish = null;
                    openingAnimation.OnFinish = null;
                    if (AppearingViaAlpha)
                    {
                        alphaAnimation.StartAnimation(1, 0, Curve.NonLinear, 1f);
                        _line.alpha = 0;
                        openingAnimation.src = openingAnimation.target = 1;
                        openingAnimation.StopAnimation();
                    }
                    else
                    {
                        alphaAnimation.src = alphaAnimation.target = 1;
                        alphaAnimation.StopAnimation();
                        _line.alpha = _viewer.TrajectoryAlpha(_obj);
                        openingAnimation.StartAnimation(1f, 0, Curve.NonLinear, 1f);
                    }
                }
                else
                {
                    openingAnimation.src = openingAnimation.target = 1;
                    openingAnimation.StopAnimation();
                }

                Vector3D zeroPoint =  _obj.TrajectoryFocus(_JD, _viewer, true);
                // While the current date is hidden, the line starts at the stored sample instead
                // of the live position.
                Vector3D fromPoint =  HiddenPoint(_JD) && (_from >= _pos.FirstIndex) && (_from <= _pos.LastIndex) ? _pos[_from] : _obj.TrajectoryPosition(_JD, false);
                // With the opening value at 1 the line reaches _lastVisible; at 0, LastVisible
                // returns _firstVisible and Update grows the line from there.
                _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(openingAnimation.src), fromPoint, zeroPoint);

                _line.AllowToBeCycled(CanBeCycled());
                _line.gameObject.SetActive(true);
            }

            /// <summary>
            /// Example: _JD 1000, period 100 and part 0.5 give 950. With a segment start of 990 and
            /// a previous period of 20, the limit is 980, so 980 is returned.
            /// </summary>
            double TimeBack(double period, double part)
            {
                double t = _JD - period * part;
                double orbitStart = _orbit.startJD;
                if (_JD < orbitStart)
                    return t;
                double previousPeriod = _obj.TrajectoryPeriod(orbitStart - 1e-4);
                return System.Math.Max(t, orbitStart - previousPeriod * part);
            }

            /// <summary>
            /// Mirrors TimeBack, capping the tail at part of the next segment's period after the
            /// current segment's finish.
            /// </summary>
            double TimeForward(double period, double part)
            {
                double t = _JD + period * part;
                double orbitFinish = _orbit.finishJD;
                if (_JD >= orbitFinish)
                    return t;
                double nextPeriod = _obj.TrajectoryPeriod(orbitFinish);
                return System.Math.Min(t, orbitFinish + nextPeriod * part);
            }


            /// <summary>
            /// FindJDInList returns the sample at or before a date, so the +1 drops the sample just
            /// before the past boundary. Each visible end is limited both by count and by time.
            /// </summary>
            void SetFromFirstLast(double period)
            {
                _from = FindJDInList(_JD);
                _firstVisible = System.Math.Max(_from - _pastCount[0], FindJDInList(TimeBack(period, _pastPart[0]))) + 1;
                _lastVisible = System.Math.Min(_from + _futureCount[0], FindJDInList(TimeForward(period, _futurePart[0])));
            }

            //добавляет "хвост" траектории объекта
            void AddTail(int direction, int count)
            {
                // Extends the past end (-1) or the future end (1) by up to count samples. It stops
                // early at the margin window, the viewer's far distance, a zero speed or a hidden
                // date.
                if (direction == 0 || _pos == null || _time == null || _line.transform.localScale.x == 0)
                    return;
                if (_time.Count == 0 && !HiddenPoint(_JD))
                {
                    _time.AddLast(_JD);
                    _pos.AddLast(_obj.TrajectoryPosition(_JD, false));
                }
                double period = _obj.TrajectoryPeriod(_JD);
                double jd = _time.Count > 0 ? (direction < 0 ? _time.First : _time.Last) : _JD;
                // Nothing is added if the end already lies beyond the margin window.
                if (jd - _JD > period * _futurePart[1] || _JD - jd > period * _pastPart[1])
                    return;
                Vector3D pos = _obj.TrajectoryPosition(jd, false);
                Vector3D translation = _viewer.Position - _obj.TrajectoryFocus(_JD, _viewer, true);
                if ((pos * _line.transform.localScale.x - translation).magnitude > _viewer.Far)
                    return;

                SolarOrbit solarOrbit = _obj.TrajectoryOrbit(jd);
                double inverseCos = _viewer.UniversalTan * solarOrbit.bodyMath.Curvature; //undesireble potentially weak object for 1/cos
                // This step is in position units, so a doubled _scale halves it and samples become
                // denser.
                double maxStep = 0.05 / _scale;
                for (int i = 0; i < count; ++i)
                {
                    // Speed comes from a one-sided difference. The date step then moves about
                    // maxStep along the path, capped at a thirtieth of the period; for example,
                    // speed 0.01 per day with maxStep 0.05 gives 5 days.
                    double h = System.Math.Max(1e-4, period/1e5);
                    Vector3D nextPos = _obj.TrajectoryPosition(jd + direction * h, false);
                    double speed = (nextPos - pos).magnitude / h; //производная
                    if (speed == 0)
                        break;
                    double delta = System.Math.Min(maxStep / speed, period / 30);
                    Vector3D pos1 = pos * _line.transform.localScale.x;
                    // For irregular orbits, the path directions a step back and a step ahead are
                    // compared. If the largest turn exceeds alphaMin, the step shrinks in
                    // proportion: a turn of three times alphaMin cuts delta to a third.
                    if (!solarOrbit.regularOrbit && ((pos1 - translation).magnitude * inverseCos > pos1.magnitude)) //in the case of irregural orbits increase delta while position is too far from (0,0,0)
                    {
                        Vector3D v1 = _obj.TrajectoryPosition(jd-delta + direction*h, false) - _obj.TrajectoryPosition(jd - delta, false);
                        Vector3D v2 = _obj.TrajectoryPosition(jd+delta + direction*h, false) - _obj.TrajectoryPosition(jd + delta, false);
                        double angle = System.Math.Abs(Vector3D.Angle(v1, v2));
                        angle = System.Math.Max(angle, System.Math.Abs(Vector3D.Angle(nextPos -pos , v2)));
                        angle = System.Math.Max(angle, System.Math.Abs(Vector3D.Angle(nextPos - pos, v1)));
                        if (angle > alphaMin)
                        {
                            delta /= angle / alphaMin;
                        }
                    }
                    jd += direction * delta;
                    SolarOrbit newSolarOrbit = _obj.TrajectoryOrbit(jd);
                    
                    // On crossing into another segment, the date is clamped to the old segment's
                    // range so that a sample lands at the boundary; the orbit and its curvature
                    // are then reread at that date.
                    if (solarOrbit != newSolarOrbit)
                    {
                        jd = MathEx.clamp(jd, solarOrbit.startJD - 1e-4, solarOrbit.finishJD);
                        solarOrbit = _obj.TrajectoryOrbit(jd);
                        inverseCos = _viewer.UniversalTan * solarOrbit.bodyMath.Curvature; //undesireble potentially weak object for 1/cos
                    }
                    // The period can differ per segment, so it is reread for the stop check and
                    // the next step.
                    period = _obj.TrajectoryPeriod(jd);
                    if (jd - _JD > period * _futurePart[1] || _JD - jd > period * _pastPart[1])
                        break;
                    // Hidden dates are never stored, and once samples exist a hidden date ends the
                    // tail instead of bridging the gap.
                    if (HiddenPoint(jd))
                    {
                        if (_time.Count > 0) //for moon when jd < moon start
                            break;
                        continue;
                    }
                    pos = _obj.TrajectoryPosition(jd, false);
                    if (direction < 0)
                    {
                        _time.AddFirst(jd);
                        _pos.AddFirst(pos);
                    }
                    else
                    {
                        _time.AddLast(jd);
                        _pos.AddLast(pos);
                    }
                }
            }

            /// <summary>
            /// Returns true only when samples were added or rebuilt, which tells Update to
            /// regenerate the mesh; trimming alone returns false.
            /// </summary>
            bool RefreshList(bool priority)
            {
                double period = _obj.TrajectoryPeriod(_JD);
                double scale = Scale();
                SolarOrbit solarOrbit = _obj.TrajectoryOrbit(_JD);
                BaseSolarObject parent = _obj.TrajectoryParent;
                bool parentChanged = ((_orbit.parent != solarOrbit.parent) || ((_parent != parent)));
                _orbit = solarOrbit;
                // && binds tighter than ||, so a scale change forces a rebuild only with priority.
                // A parent change, fewer than two samples or a date outside the sampled range
                // always force one.
                if (parentChanged || (_scale != scale)&&priority || (_time.Count < 2) || ((_JD < _time.First) || (_JD > _time.Last)))
                { // ВНИМАНИЕ force update with new scale,  грязный хак для комет
                    _pos.Clear();
                    _time.Clear();
                    _scale = scale;
                    _parent = parent;
                    AddTail(-1, _pastCount[1]);
                    AddTail(1, _futureCount[1]);
                    SetFromFirstLast(period);
                    return true;
                }
                _from = FindJDInList(_JD);

                // The [1] limits mark the outer margin where samples are dropped; the [0] limits
                // mark the visible edge where the list must grow.
                double timeBack1 = TimeBack(period, _pastPart[1]);
                double timeBack = TimeBack(period, _pastPart[0]);
                double timeFwd = TimeForward(period, _futurePart[0]);
                double timeFwd1 = TimeForward(period, _futurePart[1]);

                int first0 = _from - _pastCount[1];
                int first = _from - _pastCount[0];
                int last = _from + _futureCount[0];
                int last1 = _from + _futureCount[1];
                bool needReload = false;
                int firstD = _time.FirstIndex;
                int lastD = _time.LastIndex;
                // The front is trimmed while it lies beyond the margin by index or by time. It is
                // extended only when it falls short by both, so a front between the two limits is
                // left alone; the back end follows the same rule.
                if ((firstD < first0) || (_time.First < timeBack1))
                    do
                    {
                        _pos.RemoveFirst();
                        _time.RemoveFirst();
                        ++firstD;
                    } while ((firstD < first0) || (_time.First < timeBack1));
                else if ((firstD > first) && (_time.First > timeBack))
                {
                    AddTail(-1, _pastCount[1]);
                    needReload = true;
                }
                if ((lastD > last1) || (_time.Last > timeFwd1))
                    do
                    {
                        --lastD;
                        _pos.RemoveLast();
                        _time.RemoveLast();
                    } while ((lastD > last1) || (_time.Last > timeFwd1)); //на случай, если в animak.update не хватит времени
                else if (lastD < last && _time[lastD] < timeFwd)
                {
                    AddTail(1, _futureCount[1]);
                    needReload = true;
                }
                _firstVisible = System.Math.Max(first, FindJDInList(timeBack)) + 1;
                _lastVisible = System.Math.Min(last, FindJDInList(timeFwd));

                return needReload;
            }

            //возвращает порядковый номер ближайшей точки к текущему JD
            int FindJDInList(double JD)
            {
                // Dates outside the sampled range clamp to the end indices.
                if (_time.Count == 0)
                    return 0;
                if (JD <= _time.First)
                    return _time.FirstIndex;
                if (JD >= _time.Last)
                    return _time.LastIndex;
                // Keeps _time[min] <= JD < _time[max]. Example: times 10, 20 and 30 at indices 5
                // to 7 with JD 25: the middle index 6 holds 20 <= 25, so min becomes 6 and 6 is
                // returned.
                int min = _time.FirstIndex;
                int max = _time.LastIndex;
                while ((max - min) > 1) //при больших orbit.period и малых шагах t - 1e-10 не добегает => FindJDInList работает медленно или не работает вообще
                {
                    int middle = (min + max) / 2;
                    if (JD < _time[middle])
                        max = middle;
                    else
                        min = middle;
                }
                return min;
            }

            public void Destroy()
            {
                // Clearing _obj makes IsDistroyed true and makes Update skip all per-object work.
                if (_line != null)
                {
                    _line.gameObject.SetActive(false);
                    Object.Destroy(_line.gameObject);
                    _line = null;
                }
                _obj = null;
                _pos = null;
                _from = _firstVisible = _lastVisible = 0;
            }

            public void HideAndDestroy(bool animated)
            {
                if (_line != null)
                {
                    _line.name = "toDestroy"; //чтобы тень не пыталась с ним гобрться
                }
                Hide(animated, Destroy);
            }

            public bool IsDistroyed
            {
                get
                {
                    return _obj == null;
                }
            }

            public void Hide(bool animated, System.Action onHide)
            {
                // The callback is stored on alphaAnimation and replaces any earlier one.
                if (onHide != null)
                {
                    alphaAnimation.OnFinish = delegate()
                    {
                        onHide();
                    };
                }
                else
                    alphaAnimation.OnFinish = null;
                if (animated)
                {
                    alphaAnimation.StartAnimation(0, _line.alpha, Curve.NonLinear, 1f);
                }
                else
                {
                    _line.alpha = 0;
                    alphaAnimation.target = alphaAnimation.src = 0;
                    if (alphaAnimation.OnFinish != null)
                        alphaAnimation.OnFinish();
                }
            }

            public float Alpha
            {
                get
                {
                    if (_line == null)
                        return 0;
                    return _line.alpha;
                }
            }
            public float TransformScale
            {
                set
                {
                    if (_line != null)
                        _line.transform.localScale = new Vector3(value, value, value);
                }
            }

            //coef = (mathPoint - cameraPoint).magnitude / line pixel size
            double ScaleCoef()
            {
                Vector3D worldObjPos = _obj.TrajectoryPosition(_JD, true) + _obj.TrajectoryFocus(_JD, _viewer, true);
                double pixelSize = (worldObjPos - _viewer.Position).magnitude / _line.transform.localScale.x;
                return pixelSize * _viewer.UniversalTan;
            }

            double Scale()
            {
                // Rounds the inverse of ScaleCoef to a power of two. Example: a coefficient of 0.3
                // gives 3.83, which is truncated to 3 and raised to 4. A coefficient of 5 gives
                // 5.5, then 5, then 8, so the result is 1/8.
                double scaleCoef = ScaleCoef();
                if (scaleCoef < 1)
                    return Mathf.NextPowerOfTwo((int)(MathEx.clamp(1f / scaleCoef + 0.5f, 1, (1 << 28))));
                else
                    return 1f / Mathf.NextPowerOfTwo((int)(MathEx.clamp(scaleCoef + 0.5f, 1, (1 << 28))));
            }

            public double PriorityValue()
            {
                // Otherwise returns the ratio, at least 1, between _scale and 1/ScaleCoef; for
                // example, _scale 4 with coefficient 0.3 gives about 1.2.
                if (Alpha == 0 || _line.transform.localScale.x == 0)
                    return 1;
                double difference = 1 / ScaleCoef();
                if (_scale > difference)
                    return _scale / difference;
                else
                    return difference / _scale;
            }

            public bool CanBeCycled()
            {
                // A list holding the combined maximum count, or spanning less than a period, is
                // not treated as closed.
                if ((_time.Count < 2) || (_time.Count >= (_pastCount[1] + _futureCount[1])))
                    return false;

                double period = _obj.TrajectoryPeriod(_JD);
                if (_time.Last - _time.First < period)
                    return false;

                if ((_firstVisible < _time.FirstIndex) || (_firstVisible > _time.LastIndex))
                    return false;
                // The trail counts as closed when the first visible sample lies within 1% of the
                // smaller object size of the position one period later.
                Vector3D lineDot = _pos[_firstVisible];
                return (Vector3D.Distance(lineDot, _obj.TrajectoryPosition(_time[_firstVisible] + period, false)) <
                        System.Math.Min(_obj.TrajectorySize(_time[_firstVisible], false), _obj.TrajectorySize(_time[_firstVisible] + period, false)) * 0.01);
            }

            int LastVisible(float opened)
            {
                // The first 5% of opening draws from _firstVisible to _from, and the rest from
                // _from to _lastVisible. Example: with first 100, from 200 and last 300, opened
                // 0.525 gives about 250.
                if (opened == 1)
                    return _lastVisible;
                float i = 0.05f;
                if (opened < i)
                    return (int)(_firstVisible + (_from - _firstVisible) * opened / i);
                return (int)(_from + (_lastVisible - _from) * (opened - i) / (1 - i));
            }

            bool HiddenPoint(double JD)
            {
                // A date is also hidden when it falls on another orbit whose parent's parent at
                // that date is the object's current trajectory parent.
                SolarOrbit cur = _obj.TrajectoryOrbit(JD);
                return ((cur == null) ||  (cur.orbitType == SolarOrbit.OrbitType.Stationary) ||
                       ((cur != _obj.TrajectoryOrbit(_JD)) && (cur.parent != null) && (cur.parent.Parent(JD) == _obj.TrajectoryParent))
                        || (JD < cur.bodyMath.MinValidDate) || (JD > cur.bodyMath.MaxValidDate));
            }

            float _orbitFade = 1;
            AnimatedFloat alphaAnimation = new AnimatedFloat();
            AnimatedFloat openingAnimation = new AnimatedFloat();

            public void Update(bool priority)
            {
                // The alpha animation advances even after Destroy, so a pending fade still
                // finishes.
                if (alphaAnimation.Processing)
                    alphaAnimation.Update(Time.deltaTime);
                if (_obj != null)
                {
                    _JD = TimeManager.Instance.JD + _obj.TrajectoryTimeShift;
                    // The orbit fade takes one second to go fully out while the current date is
                    // hidden, and one second to come back in.
                    int dir = HiddenPoint(_JD) ? -1 : 1; //fade in only for current orbits
                    _orbitFade = Mathf.Clamp01(_orbitFade + dir * Time.deltaTime);
                }

                if (_line != null)
                {
                    // The mesh is deactivated whenever the combined alpha or the scale is zero.
                    _line.alpha = alphaAnimation.Current * _orbitFade * _viewer.TrajectoryAlpha(_obj);
                    bool visible = _line.alpha > 0 && _line.transform.localScale.x > 0;
                    if (_line.gameObject.activeSelf != visible)
                        _line.gameObject.SetActive(visible);
                }

                float opened = 1;
                if (openingAnimation.Processing)
                {
                    opened = openingAnimation.Update(Time.deltaTime);
                }

                if ((_obj == null) || (_line == null) || (_line.alpha == 0) || (_line.transform.localScale.x == 0))
                    return;
                Vector3D zero = _obj.TrajectoryFocus(_JD, _viewer, true);
                Vector3D fromPoint = HiddenPoint(_JD) && (_from >= _pos.FirstIndex) && (_from <= _pos.LastIndex) ? _pos[_from] : _obj.TrajectoryPosition(_JD, false);
                // New samples need a full rebuild; otherwise only the indices and end points
                // change.
                if (RefreshList(priority))
                {
                    _line.GenerateMesh(_pos, _from, _firstVisible, LastVisible(opened), fromPoint, zero);
                }
                else
                    _line.RefreshParameters(_from, _firstVisible, LastVisible(opened), fromPoint, zero);
                 
                _line.AllowToBeCycled(CanBeCycled());

            }

            public void SetColors(Color lineColor, Color dotColor)
            {
                // Unity's bool conversion treats a destroyed line as false.
                if (!_line || ((_line.lineColor== lineColor)&&(_line.dotColor ==  dotColor)))
                    return;
                _line.lineColor = lineColor;
                _line.dotColor = dotColor;
            }
        }
    }
}
