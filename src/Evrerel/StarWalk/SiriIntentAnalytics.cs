/*
 * Holds an app-group identifier and six intent result keys in private fields; the constructor and
 * Refresh have empty bodies.
 */
using UnityEngine;

namespace Evrerel.StarWalk
{
    public class SiriIntentAnalytics
    {
        private const string _appGroup = "group.renranix.StarWalk2";

        public SiriIntentAnalytics ()
        {	
        }

        public void Refresh()
        {
        }

        private string[] _resultKeys = new string[] { "IntentLaunch", "IntentLocationFailed", "IntentNoEvents", "IntentPhraseError", "IntentResponseError", "IntentSuccess"};
    }     
}
