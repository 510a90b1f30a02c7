/*
 * Declares ground kind, visibility state and visibility change enums; zero means none or
 * undetermined in each.
 */
using UnityEngine;

namespace ProceduralSpider
{
    public enum GroundType
    {
        None = 0, Ground = 1, Wall = 2
    }

    public enum Visibility
    {
        Undetermined = 0, Visible = 1, Invisible = 2
    }

    public enum VisibilityEvent
    {
        None = 0, GotVisible = 1, GotInvisible = 2
    }
}
