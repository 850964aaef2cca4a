using UnityEngine;

using Evrerel.Utils;
using Evrerel.Interface;
using SimpleJSON;

namespace Evrerel
{
}
