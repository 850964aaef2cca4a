/*
 * Delivers a string message through Unity's BroadcastMessage to a scene object found by name and
 * to its children, then destroys its own GameObject. Until that succeeds, Update calls the
 * parameterless SendMessage every frame, so the component can be placed before its target exists.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.StarWalk
{
    public class BroadcastObject : MonoBehaviour
    {
        public string objectName, methodName, message;
        private bool alreadySended;

        public BroadcastObject()
        {

        }

        public void SendMessage(string objectName, string methodName, string message)
        {
            this.objectName = objectName;
            this.methodName = methodName;
            this.message = message;
            SendMessage();
        }

        public void SendMessage()
        {
            // If any of the three fields is empty, nothing is sent and the object stays alive, so
            // the next Update tries again.
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(methodName) || string.IsNullOrEmpty(message))
            {

                return;
            }
            GameObject broadcast = GameObject.Find(objectName);

            if (broadcast == null)
            {
                return;
            }
            broadcast.BroadcastMessage(methodName, message);
            // Destroying the carrier right after a successful send keeps later Updates from
            // broadcasting the same message again.
            Destroy(gameObject);
        }

        // Update is called once per frame
        void Update()
        {
            if (!alreadySended)
            {
                SendMessage();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
