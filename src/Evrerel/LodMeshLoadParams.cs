/*
 * Mesh load parameters, adding nothing beyond simple resource parameters.
 */
using UnityEngine;

namespace Evrerel
{
    public class LodMeshLoadParams : LodSimpleResourceLoadParams { }
}
