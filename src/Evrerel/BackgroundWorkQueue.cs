/*
 * Runs queued actions one after another on a thread-pool thread, using two queues that swap roles:
 * new work goes into the preparing queue while a worker drains the processing queue. EnqueueWork
 * swaps the queues and starts a worker only when no worker is active. When a worker finishes, it
 * clears the active flag and hands Dispatcher a callback that calls EnqueueWork(null). That call
 * swaps in any work queued in the meantime and starts the next batch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Evrerel
{
    public class BackgroundWorkQueue
    {
        private Queue<BackgroundWork> _works1 = new Queue<BackgroundWork>();
        private Queue<BackgroundWork> _works2 = new Queue<BackgroundWork>();

        private Queue<BackgroundWork> _preparingWorks;
        private Queue<BackgroundWork> _processingWorks;

        private volatile bool _threadIsActive;

        /// <summary>
        /// Selects which of _works1 and _works2 is the processing queue; flipping it and calling
        /// SetQueueRoles swaps the two.
        /// </summary>
        private volatile bool _works1Processing;
        private volatile bool _clearProcessingWorks;

        private static BackgroundWorkQueue mainQueue = new BackgroundWorkQueue();

        public static BackgroundWorkQueue MainQueue
        {
            get
            {
                return mainQueue;
            }
        }

        public BackgroundWorkQueue()
        {
            SetQueueRoles();
        }

        public BackgroundWork EnqueueWork(Action action)
        {
            BackgroundWork work = null;

            if (action != null)
            {
                work = new BackgroundWork(action);
                _preparingWorks.Enqueue(work);
            }

            if (_threadIsActive == false)
            {
                if (_processingWorks.Count == 0)
                {
                    // With no worker running, enqueuing A puts it in the preparing queue, this
                    // swap turns that queue into the processing one, and a worker is started on A.
                    _works1Processing = !_works1Processing;
                    SetQueueRoles();
                }

                if (_processingWorks.Count > 0)
                {
                    _threadIsActive = true;
                    _clearProcessingWorks = false;
                    ThreadPool.QueueUserWorkItem(ThreadCallback);
                }
            }

            return work;
        }

        public void Clear()
        {
            _preparingWorks.Clear();
            // Work already in the processing queue stops after the current action, because the
            // worker empties that queue when it sees this flag; starting the next batch resets it.
            _clearProcessingWorks = true;
        }

        public bool IsProcessing()
        {
            return _threadIsActive || _preparingWorks.Count > 0;
        }

        private void ThreadCallback(System.Object obj)
        {
            while (_processingWorks.Count > 0)
            {
                BackgroundWork bw = _processingWorks.Dequeue();
                if (bw.IsCanceled)
                {
                    continue;
                }
                try
                {
                    bw.Action.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError("BackgroundWorkQueue: Exception in work: " + e.Message + " IN " + e.StackTrace);
                }
                
                if (_clearProcessingWorks)
                {
                    _processingWorks.Clear();
                }
            }
            _threadIsActive = false;
            Dispatcher.Add (() => 
            {
                EnqueueWork (null);
            });
        }

        private void SetQueueRoles()
        {
            if (_works1Processing)
            {
                _processingWorks = _works1;
                _preparingWorks = _works2;
            }
            else
            {
                _processingWorks = _works2;
                _preparingWorks = _works1;
            }
        }
    }
}
