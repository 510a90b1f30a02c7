/*
 * Holds the full catalogue of choices and the saved form of a player's picks. CharacterOptions
 * groups mesh option assets by CharacterMeshOptionType and holds skin materials and poster
 * colours. SerializeableChosenOptions and SerializeableChosenOption store a selection as plain
 * ints, an enum and a Color rather than asset references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CharacterCreator
{
    [CreateAssetMenu(fileName = "CharacterOptions", menuName = "CharacterCreator/Character Options")]
    public class CharacterOptions : ScriptableObject
    {
        /// <summary>
        /// Each type key maps to an array of mesh option assets.
        /// </summary>
        public GenericDictionary<CharacterMeshOptionType, CharacterMeshOption[]> options;
        public SkinOption[] skinMaterialOptions;
        public Color[] posterSkinOptions, posterHairOptions;
    }

    [System.Serializable]
    public class SkinOption
    {
        public Sprite icon;
        public Material material;
        public bool showInCreator = true;
    }

    [System.Serializable]
    public class SerializeableChosenOptions
    {
        public int skinIndex;
        public List<SerializeableChosenOption> meshOptions;
        /// <summary>
        /// The only constructor always assigns eyeColor, so this Color.blue initializer is
        /// overwritten whenever that constructor is used.
        /// </summary>
        public Color eyeColor = Color.blue;
        public SerializeableChosenOptions(List<SerializeableChosenOption> options,int skinIndex,Color eyeColor)
        {
            meshOptions = options;
            this.skinIndex = skinIndex;
            this.eyeColor = eyeColor;
        }
    }

    [System.Serializable]
    public class SerializeableChosenOption
    {
        public int meshIndex;
        public int materialIndex;
        public int materialIndex2;
        public int materialIndex3;
        public CharacterMeshOptionType optionType;
        /// <summary>
        /// The parameters matIndex2 and matIndex3 set the fields materialIndex2 and materialIndex3.
        /// </summary>
        public SerializeableChosenOption(int meshIndex, int materialIndex, int matIndex2, int matIndex3, CharacterMeshOptionType optionType)
        {
            this.meshIndex = meshIndex;
            this.materialIndex = materialIndex;
            this.optionType = optionType;
            materialIndex2 = matIndex2;
            materialIndex3 = matIndex3;
        }
    }

}
