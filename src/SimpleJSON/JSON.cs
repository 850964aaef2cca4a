using System;

namespace SimpleJSON
{
    /// <summary>
    /// The basic JSON class.
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// Parses the given string into a JSONNode.
        /// </summary>
        /// <param name="aJSON">String to parse.</param>
        /// <returns>A JSONNode generated from the given string.</returns>
        public static JSONNode Parse(string aJSON)
        {
            // Parsing is done by JSONNode.Parse; this is only a static entry point.
            return JSONNode.Parse(aJSON);
        }
    }
}
