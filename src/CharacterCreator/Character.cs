/*
 * Declares two enums: named character bone options and the categories of character mesh options.
 */
using UnityEngine;
using System;

namespace CharacterCreator
{
    [System.Serializable]
    public enum CharaBoneOption
    {
        Head, LeftHand, RightHand, LeftFood, RightFood
    }

    public enum CharacterMeshOptionType
    {
        Hair, Head, FacialHair, Accessory, Body, Eyes, Mouth, Nose, Ears, ArmsAndLegs, Skin, Iris
    }
}
