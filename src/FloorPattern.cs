/*
 * Declares an empty class that holds no state or behaviour.
 */
using UnityEngine;

public class FloorPattern
{
}
