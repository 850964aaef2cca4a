/*
 * Reports the shortcut service as unavailable and accepts donations and record requests without
 * acting on them, so resultCallback is never invoked.
 */
using System;
using UnityEngine;

namespace Evrerel.Siri
{
    public class UnitySiriShortcutService : ISiriShortcutService, IDisposable
    {
        public bool IsAvailable
        {
            get
            {
                return false;
            }
        }

        public void DonateInteraction(string intentName, string suggestedInvocationPhrase, RegisterResultReceivedCallback resultCallback)
        {
        }

        public void DonateInteraction(string intentName, RegisterResultReceivedCallback resultCallback)
        {
            // Forwards with a null phrase, so both overloads end in the same empty method.
            DonateInteraction(intentName, null, resultCallback);
        }

        public void ShowRecordController(string intentName)
        {
        }

        public void Dispose()
        {
        }
    }
}
