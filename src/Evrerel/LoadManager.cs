/*
 * Static entry point for loading asset bundles asynchronously. LoadAsset checks the file through
 * Utils.IsFileExists, creates a single hidden, persistent manager object on first use, adds the
 * bundle prefix to the path and queues the request. The manager's Update empties the queue each
 * frame and starts one WWW coroutine per request. Each callback receives the bundle, or null on
 * error. The queue is locked both while it is filled and while it is emptied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel
{
	public class LoadManager : MonoBehaviour 
    {
        private static LoadManager instance = null;

        public delegate void CompleteDelegate (AssetBundle assetBundle);

        struct PathObject
        {
            public string path;
            public CompleteDelegate complete;

            public PathObject (string path, CompleteDelegate complete)
            {
                this.path = path;
                this.complete = complete;
            }
        }

        private static Queue<PathObject> actions;

	    //инициализация менеджера
		private static void Instantiate()
		{
			// Creates the manager and its queue once; later calls reuse both.
			if (null == instance)
			{
				GameObject managerObject = new GameObject("[LoadManager]");
				// The manager object survives scene loads, so queued and running loads carry on
				// across them.
				DontDestroyOnLoad(managerObject);
                managerObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
				instance = managerObject.AddComponent<LoadManager>();
                actions = new Queue<PathObject>();
			}
		}

        public static void LoadAsset(string path, CompleteDelegate complete)
        {
            // The lambda hands complete a null bundle if IsFileExists invokes it. Only a definite
            // false stops the request here; a null result goes on like true.
            bool? isExists = Utils.IsFileExists (path, () => complete(null));

            if (isExists != null) {
                if (isExists == false)
                    return;
            }

            Instantiate ();

            path = Utils.AddAssetBundlePrefix (path);

            Add (path, complete);
        }

        private static void Add (string path, CompleteDelegate complete)
        {
            lock(actions)
            {
                actions.Enqueue(new PathObject(path, complete));
            }
        }

        /// 
        /// Загрузка ассет бандла с указанным адресом.
        /// 
        private IEnumerator Load(string path, CompleteDelegate complete)
        {
            WWW www = new WWW(path);
            // Yielding the WWW suspends the coroutine until the download finishes.
            yield return www;

            // Any error text counts as failure and is reported as a null bundle, so callbacks must
            // handle null.
            if (String.IsNullOrEmpty(www.error))
            {
                AssetBundle assetBundle = www.assetBundle;

                complete(assetBundle);
            }
            else
            {
                complete(null);
            }
        }	

		void Update() 
        {
            if (actions == null)
                return;

            lock (actions)
            {
                // Every queued request starts in the same frame, and nothing limits how many
                // downloads run at once.
                foreach(PathObject p in actions)
                {
                    StartCoroutine(Load(p.path, p.complete));
                }

                actions.Clear ();
            }
		}
	}
}
