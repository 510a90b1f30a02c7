/*
 * ScriptableObject assets and serializable data classes that describe one selectable character
 * mesh: its renderer, rendering flags, cutoff plane, up to three lists of material choices, its
 * links to other mesh options and its poster elements. Each option asset is tagged with a
 * CharacterMeshOptionType.
 */
using UnityEngine;

namespace CharacterCreator
{
    [CreateAssetMenu(fileName = "CharacterMeshOption", menuName = "CharacterCreator/Character Mesh Option")]
    public class CharacterMeshOption : ScriptableObject
    {
        public CharacterMeshOptionType optionType;
        public SkinnedMeshRenderer mesh;
        public MeshRenderer unskinnedMesh;
        public CharaBoneOption unskinnedBoneOption;
        public bool castShadows = true;
        public bool cutHair;
        public bool showInCreator = true;
        /// <summary>
        /// Stored as a point together with cutoffNormal below.
        /// </summary>
        public Vector3 cutoffPoint;
        public Vector3 cutoffNormal;
        public bool skin;
        public MaterialOption[] materialOptions;
        /// <summary>
        /// materialOptions2 and materialOptions3 are separate choice lists alongside
        /// materialOptions.
        /// </summary>
        public MaterialOption[] materialOptions2;
        public MaterialOption[] materialOptions3;
        /// <summary>
        /// These two arrays reference other assets of this same type, so options can name each
        /// other.
        /// </summary>
        public CharacterMeshOption[] requiredOtherMeshes;
        public CharacterMeshOption[] disallowedOtherMeshes;
        public Material secondMaterial;
        public bool copyMatOption = false;
        public PosterElement[] posterElements;
        public Sprite Icon;
        public bool symbolic;
        public CharacterMeshOption hatDefault;
    }

    [System.Serializable]
    public class MaterialOption
    {

        public Sprite icon;
        public Material material;
        /// <summary>
        /// New entries start as allowed.
        /// </summary>
        public bool allowed = true;
    }

    [System.Serializable]
    public class PosterElement
    {
        public Sprite sprite;
        public int sortingOrder;
        /// <summary>
        /// Defaults to -1 rather than 0 when not set in the inspector.
        /// </summary>
        public int matIndex = -1;
    }

}
