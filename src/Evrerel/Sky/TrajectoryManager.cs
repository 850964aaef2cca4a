/*
 * Keeps one Trajectory per pair of viewer and object in a lazily created singleton. ShowTrajectory
 * creates the entry on demand, names it and sets its colors. Hiding calls HideAndDestroy, but the
 * entry stays in the dictionary until Update sees IsDistroyed and removes it. Unless Update runs
 * in fast mode, it finds the single trajectory with the highest positive PriorityValue across all
 * viewers and updates that one in priority mode. All other trajectories update normally.
 * RefreshColors gives selected colors only to the trajectory whose object and viewer both match
 * the selection.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Evrerel.Sky;

namespace Evrerel.Sky
{

    /// Trajectory Manager create trajectories for object and destroys it.
    public class TrajectoryManager
    {
        private static TrajectoryManager _instance;
        /// <summary>
        /// Created on first access. The instance is never reset.
        /// </summary>
        public static TrajectoryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TrajectoryManager();
                }
                return _instance;
            }

        }

        /// First key is IViewer, second key is Object which has trajectory
        Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>> trajectories = new Dictionary<IViewer, Dictionary<ITrajectoryObject, Trajectory>>();

        List<ITrajectoryObject> _toRemove = new List<ITrajectoryObject>();

        public void Update(bool fast)
        {
            Trajectory maxPriorityTrajectory = null;
            if (!fast)
            {
                // The search starts at zero with a strict comparison, so a trajectory whose
                // priority is 0 or below is never chosen. On a tie, the first one enumerated wins.
                // In fast mode nothing is chosen, so every trajectory updates normally.
                double maxPriority = 0.0f;
                foreach (var viewerItem in trajectories)
                {
                    var trajDict = viewerItem.Value;
                    foreach (var trajItem in trajDict)
                    {
                        Trajectory trajectory = trajItem.Value;
                        double priority = trajectory.PriorityValue();
                        if (maxPriority < priority)
                        {
                            maxPriority = priority;
                            maxPriorityTrajectory = trajectory;
                        }
                    }
                }
            }

            foreach (var viewerItem in trajectories)
            {
                var trajDict = viewerItem.Value;
                foreach (var trajItem in trajDict)
                {
                    ITrajectoryObject iobj = trajItem.Key;
                    Trajectory trajectory = trajItem.Value;
                    bool priorityUpdateMode = trajectory == maxPriorityTrajectory;
                    trajectory.Update(priorityUpdateMode);
                    if (trajectory.IsDistroyed)
                    {
                        // Removal is deferred because removing from a Dictionary while enumerating
                        // it throws InvalidOperationException.
                        _toRemove.Add(iobj);
                    }
                }

                // The list is applied and cleared once per viewer. A viewer whose dictionary
                // empties keeps its empty entry.
                foreach (var iobj in _toRemove)
                {
                    trajDict.Remove(iobj);
                }
                _toRemove.Clear();
            }
        }

        public List<ITrajectoryObject> GetTrajectoryObjects(IViewer viewer)
        {
            Dictionary<ITrajectoryObject, Trajectory> dict;
            if (trajectories.TryGetValue(viewer, out dict))
            {
                trajectories[viewer] = dict;
                // Returns a copy of the keys, so the caller may show or hide trajectories while
                // iterating the result.
                return new List<ITrajectoryObject>(dict.Keys);
            }
            else
            {
                return new List<ITrajectoryObject>();
            }
        }

        public void ShowTrajectory(ITrajectoryObject iobj, IViewer viewer, string name, double pastTail, Color lineColor, Color dotColor)
        {
            // Nothing is created for a null object or for one whose period at the current date is
            // zero.
            if (BadObject(iobj, TimeManager.Instance.JD))
                return;

            Dictionary<ITrajectoryObject, Trajectory> dict;
            if (!trajectories.TryGetValue(viewer, out dict))
            {
                dict = new Dictionary<ITrajectoryObject, Trajectory>();
                trajectories[viewer] = dict;
            }

            Trajectory trajectory;
            if (!dict.TryGetValue(iobj, out trajectory))
            {
                string trajName = "Trajectory " + name;
                // Counts the viewers that already have this object, before the new entry is added.
                // The first gets "Trajectory X", and a third viewer gets "Trajectory X 2".
                var objectViewersNumber = trajectories.Count(x => x.Value.ContainsKey(iobj));
                if (objectViewersNumber > 0)
                {
                    trajName += " " + objectViewersNumber;
                }

                trajectory = new Trajectory(trajName, pastTail);
                dict[iobj] = trajectory;
            }
            // This also runs for an existing trajectory, so a repeat call re-shows it and applies
            // the new colors.
            trajectory.ShowTrajectory(iobj, viewer, true);
            trajectory.SetColors(lineColor, dotColor);
        }

        public Trajectory GetTrajectory(ITrajectoryObject iobj, IViewer viewer)
        {
            // Needed because Dictionary.TryGetValue throws ArgumentNullException on a null key.
            if (iobj == null || viewer == null)
                return null;

            Dictionary<ITrajectoryObject, Trajectory> dict;
            if (trajectories.TryGetValue(viewer, out dict))
            {
                Trajectory trajectory;
                if (dict.TryGetValue(iobj, out trajectory))
                {
                    return trajectory;
                }
            }
            return null;
        }

        public void RefreshColors(Color lineColor, Color dotColor, Color lineSelectedColor, Color dotSelectedColor, ITrajectoryObject selectedObject, IViewer selectedViewer)
        {
            foreach (var viewerItem in trajectories)
            {
                var trajDict = viewerItem.Value;
                foreach (var trajItem in trajDict)
                {
                    Trajectory trajectory = trajItem.Value;
                    if (trajectory.TrajectoryObject == selectedObject && trajectory.Viewer == selectedViewer)
                    {
                        trajectory.SetColors(lineSelectedColor, dotSelectedColor);
                    }
                    else
                    {
                        trajectory.SetColors(lineColor, dotColor);
                    }
                }
            }
        }

        public void SetColors(ITrajectoryObject iobj, IViewer viewer, Color lineColor, Color dotColor)
        {
            Trajectory trajectory = GetTrajectory(iobj, viewer);
            if (trajectory != null)
            {
                trajectory.SetColors(lineColor, dotColor);
            }
        }

        public void HideTrajectory(ITrajectoryObject iobj, IViewer viewer)
        {
            Trajectory trajectory = GetTrajectory(iobj, viewer);
            if (trajectory != null)
            {
                // The entry remains until Update finds IsDistroyed set.
                trajectory.HideAndDestroy(true);
            }
        }

        public void HideTrajectories()
        {
            foreach (var trajectory in trajectories.Values)
            {
                foreach (var item in trajectory.Values)
                {
                    item.HideAndDestroy(true);
                }
            }
        }
        /// <summary>
        /// Hide iobj's trajectory to one position and show to another on this position
        /// </summary>
        /// <param name="iobj"></param>
        /// <param name="obj"></param>
        /// <param name="animated"></param>
        public void SetParent(ITrajectoryObject iobj, BaseSolarObject obj, bool animated)
        {
            foreach (var dictItem in trajectories)
            {
                Trajectory traj;
                if (dictItem.Value.TryGetValue(iobj, out traj))
                {
                    if (animated)
                    {
                        // In animated mode the parent changes only after the hide completes. The
                        // trajectory is then shown again for the viewer held in dictItem.Key.
                        // Without animation, only the parent changes and no trajectory is re-shown
                        // here.
                        traj.Hide(true, () =>
                                           {
                                               iobj.TrajectoryParent = obj;
                                               traj.ShowTrajectory(iobj, dictItem.Key, true);
                                           });
                    }
                    else
                    {
                        iobj.TrajectoryParent = obj;
                    }
                }
            }
        }

        public static bool BadObject(ITrajectoryObject iobj, double JD)
        {
            // A period of zero means the object has no trajectory.
            return iobj == null || iobj.TrajectoryPeriod(JD) == 0;
        }
    }
}
