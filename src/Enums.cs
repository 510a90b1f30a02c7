/*
 * Declares enums for axe types, compass directions, three-valued rule settings and hat found or
 * lost states.
 */
using UnityEngine;

public enum AxeType
{
    FlyingHead,
    Shatter,
    Bomb,
    Wings,
    Bounce,
    Shrink,
    Grow
}

public enum Direction
{
    North,
    East,
    South,
    West
}

public enum RuleType
{
    Yes,
    No,
    DontCare
}

public enum HatState
{
    NotFound,
    Found,
    Lost
}
