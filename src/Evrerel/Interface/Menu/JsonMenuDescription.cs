/*
 * Loads a JSON file from streaming assets and keeps its root object as a string-keyed dictionary
 * for menu lookups.
 */
using MiniJSON;
using System.Collections.Generic;
namespace Evrerel.Interface.Menu
{
    public class JsonMenuDescription: IMenuDescription
    {
        public JsonMenuDescription(string path)
        {

            var text = path.LoadTextFromStreamingAssets();
            // The `as` cast leaves DJson null when the parsed root is not a JSON object.
            _djson = Json.Deserialize(text) as Dictionary<string, object>;

        }


        public Dictionary<string,object> DJson{ get{ return _djson;}}
        private readonly Dictionary<string,object> _djson;
    }
}
