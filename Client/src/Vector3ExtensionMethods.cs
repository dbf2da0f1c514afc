/*
 * Converts component-wise between Unity's Vector3 and MagnaliumEngine.Vector3, in both directions.
 */
using UnityEngine;

public static class Vector3ExtensionMethods
{
    public static MagnaliumEngine.Vector3 Convert(this Vector3 vector) => new(vector.x, vector.y, vector.z);
    public static Vector3 Convert(this MagnaliumEngine.Vector3 vector) => new(vector.x, vector.y, vector.z);
}
