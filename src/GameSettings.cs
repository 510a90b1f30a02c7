/*
 * Holds the ordered level list, whose indices are the level numbers stored in saves, plus the hats
 * and the default character.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "GameSettings", menuName = "Scriptable Objects/GameSettings")]
public class GameSettings : ScriptableObject
{
    public LevelInfo[] levels;
    public HatSO[] hats;
    
    public CharacterCreator.SerializeableChosenOptions defaultChara;
}

[Serializable]
public class LevelInfo
{
    public string displayName;
    public string loadName;
    public int act = 1;
}
