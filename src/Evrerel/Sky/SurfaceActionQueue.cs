/*
 * Runs open and close actions for one body's surfaces one at a time. Enqueue stamps each action
 * with the current priority round, ignores actions equal to a queued or running one, and re-sorts
 * the list. Launch starts the head action when nothing is running. OnActionFinish, wired to the
 * surface's VisibilityChangeFinished, reports back to the body and starts the next action.
 * Optimize cancels opposite actions on the same surface and can replace the running action with
 * its queued opposite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky {
internal class SurfaceActionQueue {
    /// <summary>
    /// Round counter bumped by UpdatePriority; actions from earlier rounds sort ahead of later
    /// ones.
    /// </summary>
    private int currentPriority;

    private BaseBody ownerBody;
    private SurfaceAction currentAction;

    private List<SurfaceAction> q = new List<SurfaceAction>();

    public SurfaceActionQueue(BaseBody body) {
        ownerBody = body;
    }

    public void UpdatePriority() {
        currentPriority++;
    }

    /// <summary>
    /// Dequeue and Peek assume a non-empty list.
    /// </summary>
    public void Dequeue() {
        q.RemoveAt(0);
    }

    public SurfaceAction Peek() {
        return q[0];
    }

    public void Enqueue(SurfaceAction action) {
        if (q.Contains(action) || currentAction == action)
            return;
        action.priority = currentPriority;
        q.Add(action);
        // Sorted on every add; List.Sort is not stable, so actions that compare equal may change
        // order.
        q.Sort((x, y) => HasMorePriority(x, y));
    }

    public string Description {
        get {
            var str = string.Empty;
            for (int i = 0; i < q.Count; i++) {
                str += q[i].Description;
            }

            return str;
        }
    }

    public void Launch() {
        if (currentAction == null) {
            ProcessActionQueue();
        }
    }

    /// <summary>
    /// Lower round numbers come first. Within a round, the order is: closing (Open false) non-main
    /// actions, then main-surface actions, then opening non-main actions. Among main-surface
    /// actions, closing precedes opening.
    /// </summary>
    private int HasMorePriority(SurfaceAction x, SurfaceAction y) {
        bool xIsMain = ownerBody.IsMainSurface(x.SurfaceName);
        bool yIsMain = ownerBody.IsMainSurface(y.SurfaceName);
        bool xIsClose = x.Open;
        bool yIsClose = y.Open;


        if (x.priority != y.priority) {
            return x.priority < y.priority ? -1 : 1;
        }
        else {
            if (xIsMain == yIsMain) {
                if (xIsClose && !yIsClose) {
                    return 1;
                }
                else if (!xIsClose && yIsClose) {
                    return -1;
                }

                return 0;
            }
            else if (!xIsMain) {
                if (xIsClose) {
                    return 1;
                }

                return -1;
            }
            else {
                if (yIsClose) {
                    return -1;
                }
                else {
                    return 1;
                }
            }
        }
    }

    public int Count {
        get { return q.Count; }
    }

    /// <summary>
    /// For the first pair on the same surface with opposite Open values, both are dropped if the
    /// surface's active state already equals the later action's Open. Otherwise only the earlier
    /// action is dropped. The method then recurses; nested calls return after their first removal.
    /// </summary>
    public void Optimize(int recursiveLayer) {
        Debug.Log("Queue before optimization: " + Description);
        for (int i = 0; i < q.Count; i++)
            for (int j = i + 1; j < q.Count; j++) {
                if (q[i].SurfaceName == q[j].SurfaceName && q[i].Open != q[j].Open) {
                    var surface = ownerBody.GetSurface(q[i].SurfaceName);

                    if (((Component) surface).gameObject.activeSelf == q[j].Open) {
                        // j is removed first because j > i, so index i still points at the same
                        // item.
                        q.RemoveAt(j);
                        q.RemoveAt(i);
                    }
                    else {
                        q.RemoveAt(i);
                    }

                    Optimize(recursiveLayer + 1);
                    if (recursiveLayer > 0) {
                        return;
                    }
                }
            }

        // Only at the top level: a queued action that reverses the running one on the same surface
        // replaces it and starts at once.
        if (recursiveLayer == 0 && q.Count > 0 && currentAction != null) {
            for (int i = 0; i < Count; i++) {
                if (currentAction.SurfaceName == q[i].SurfaceName && currentAction.Open != q[i].Open) {
                    currentAction = q[i];
                    q.RemoveAt(i);
                    StartCurrentAction();
                    break;
                }
            }
        }
    }

    private void ProcessActionQueue() {
        // Nothing starts until the body is ready; a later Launch or finish callback tries again.
        if (!ownerBody.IsReady)
            return;

        // A current action that exists but is not yet playing is kept and started, not replaced.
        if ((currentAction == null || !currentAction.Playing) && Count > 0) {
            currentAction = Peek();
            Dequeue();
        }


        StartCurrentAction();
    }


    private void StartCurrentAction() {
        if (currentAction != null && !currentAction.Playing) {
            var surface = ownerBody.GetSurface(currentAction.SurfaceName);
            Debug.Log("Launch " + currentAction.Description);
            currentAction.Playing = true;
            // The callback is set before Launch, so a surface that finishes immediately still
            // reaches OnActionFinish.
            surface.VisibilityChangeFinished = OnActionFinish;
            surface.Launch(currentAction.Open);
        }
    }

    public void OnActionFinish() {
        ownerBody.SurfaceActionFinished(currentAction);
        // currentAction is cleared before ProcessActionQueue so that the next queued action is
        // taken.
        currentAction = null;
        ProcessActionQueue();
    }
}
}
