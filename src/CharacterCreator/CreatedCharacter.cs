/*
 * Builds and rebuilds a character's visible body parts from a catalog of mesh options, and turns
 * the current choices back into saveable indices. Each option type holds one root ChosenOption in
 * chosenOptions. Creating a ChosenOption instantiates its renderers, then recursively creates the
 * options it requires as dependent nodes, so every root forms a tree that removal, material and
 * skin changes walk through. Skinned meshes are rebound to this character's skeleton, and
 * unskinned meshes are parented to reference bones. The shared hairCutter field lets FixHairCutoff
 * rebuild the hair and set a cutting plane on its material whenever the cutter or hair changes.
 * Awake loads a saved look, and Start falls back to the default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CharacterCreator
{
    public class CreatedCharacter : MonoBehaviour
    {
		/// <summary>
		/// Catalog of mesh options keyed by type; the saved mesh and material indices are positions
		/// in these arrays.
		/// </summary>
		public CharacterOptions options;
		public Animator animator;
		/// <summary>
		/// One root per option type. An entry can be null after a disallowed option removed its
		/// root, so most loops check for null; GetChosenOption and GetChosenOptions do not.
		/// </summary>
		GenericDictionary<CharacterMeshOptionType, ChosenOption> chosenOptions;
		[Header("References")]
		public Transform rootBone;
		/// <summary>
		/// Indexed by (int)unskinnedBoneOption to find the parent bone for unskinned meshes.
		/// </summary>
		public Transform[] referenceBones;
		int skinIndex = 0;
		/// <summary>
		/// Set by ApplySkin(int) and handed to every option created later in ChooseOption.
		/// </summary>
		Material skin;
		/// <summary>
		/// The node whose option has cutHair. The ChosenOption constructor sets it and Remove
		/// clears it, and both then call FixHairCutoff.
		/// </summary>
		ChosenOption hairCutter;
		public RenderingLayerMask layerMask = RenderingLayerMask.defaultRenderingLayerMask;
		[NonSerialized]
		public SkinnedMeshRenderer eyeRenderer;
		Color eyeColor = Color.blue;
		/// <summary>
		/// Every renderer an option instantiates is added here and removed again before it is
		/// destroyed.
		/// </summary>
		public List<Renderer> renderers = new List<Renderer>();

		[Serializable]
		public class SerializedCharaOption
		{
			public CharacterMeshOptionType optionType;
			public int meshIndex = 0, matIndex = 0;
		}

		/// <summary>
		/// One instantiated option. The chosenMat fields hold material indices per slot, with -1
		/// meaning none chosen, and dependentObjects holds the nodes built for requiredOtherMeshes.
		/// </summary>
		public class ChosenOption
		{
			public CharacterMeshOption meshOption;
			[NonSerialized]
			public SkinnedMeshRenderer meshObject;
			[NonSerialized]
			public MeshRenderer unskinnedMeshObject;
			public int chosenMat = -1;
			public int chosenMat2 = -1;
			public int chosenMat3 = -1;
			public int chosenMesh = -1;
			List<ChosenOption> dependentObjects;

			public ChosenOption(CreatedCharacter chara, CharacterMeshOption option, bool forceHat = false)
			{
				// chosenMesh stays -1 when the catalog has no array for this type, or when the
				// option is not in it.
				if (chara.options.options.ContainsKey(option.optionType))
					chosenMesh = Array.IndexOf(chara.options.options[option.optionType], option);

				meshOption = option;
				if (option.mesh != null)
				{
					meshObject = UnityEngine.Object.Instantiate(option.mesh, chara.transform);
					meshObject.renderingLayerMask = chara.layerMask;
					chara.renderers.Add(meshObject);
					meshObject.shadowCastingMode = option.castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
					meshObject.updateWhenOffscreen = true;
					// Each bone of the new renderer is swapped for the same-named transform under
					// rootBone, so the mesh follows this character's skeleton.
					chara.MapBones(meshObject);

					// Unity's materials getter returns a copy of the array, so the edited array
					// has to be assigned back.
					if (option.secondMaterial != null && meshObject.materials.Length > 1)
					{
						Material[] tempMats = meshObject.materials;
						tempMats[1] = option.secondMaterial;
						meshObject.materials = tempMats;
					}

					if (option.optionType == CharacterMeshOptionType.Eyes)
						chara.eyeRenderer = meshObject;
				}
				else
					meshObject = null;

				bool hatMesh = false;

				if (option.unskinnedMesh != null)
				{
					Transform parentBone = chara.referenceBones[(int)option.unskinnedBoneOption];
					// The hat variant is used when forced, or when a hair cutter with an unskinned
					// mesh is already on the character.
					if (option.hatDefault != null && (forceHat || (chara.hairCutter != null && chara.hairCutter.unskinnedMeshObject != null)))
					{
						unskinnedMeshObject = UnityEngine.Object.Instantiate(option.hatDefault.unskinnedMesh, parentBone);
						hatMesh = true;
					}
					else
						unskinnedMeshObject = UnityEngine.Object.Instantiate(option.unskinnedMesh, parentBone);

					unskinnedMeshObject.renderingLayerMask = chara.layerMask;
					chara.renderers.Add(unskinnedMeshObject);
					unskinnedMeshObject.transform.localRotation = Quaternion.Euler(-90, 0, 0);
					unskinnedMeshObject.transform.position = chara.transform.position;
					// posDiff is the bone's rest-pose position in character space. Offsetting by
					// its negative puts the mesh origin back at the character root when the
					// skeleton is in its default pose.
					Vector3 posDiff = GetDefaultPosOfBone(chara, parentBone);
					unskinnedMeshObject.transform.localPosition = -posDiff;

					// The hair is rebuilt here, so a hair option created afterwards already sees
					// this cutter.
					if (option.cutHair)
					{
						chara.hairCutter = this;
						chara.FixHairCutoff();
					}
				}
				else
					unskinnedMeshObject = null;

				dependentObjects = new List<ChosenOption>();
				for (int i = 0; i < option.requiredOtherMeshes.Length; i++)
				{
					var type = option.requiredOtherMeshes[i].optionType;
					int matToCopyIndex = 0;
					// The required mesh copies the material index of the already chosen option of
					// its type. The index is checked against the required mesh's own material list
					// and falls back to 0, as it does when no material is chosen (-1).
					if (chara.chosenOptions.ContainsKey(type) && chara.chosenOptions[type].chosenMat >= 0 && option.requiredOtherMeshes[i].materialOptions.Length > chara.chosenOptions[type].chosenMat)
						matToCopyIndex = chara.chosenOptions[type].chosenMat;

					// This is a recursive call, so meshes required by required meshes are built as
					// deeper nodes.
					var newOption = new ChosenOption(chara, option.requiredOtherMeshes[i], false);
					dependentObjects.Add(newOption);

					if (newOption.meshOption.materialOptions.Length > 0)
						newOption.ChooseMat(0, matToCopyIndex, hatMesh);
				}
			}

			/// <summary>
			/// Restores the options this one disallowed, then tears down its whole subtree. The
			/// caller must still drop or replace this node's entry in chosenOptions.
			/// </summary>
			public void Remove(CreatedCharacter chara)
            {
				foreach (var option in meshOption.disallowedOtherMeshes)
				{
					// ReturnMissing re-creates the option as a dependent in every tree whose nodes
					// require it but lack it.
					chara.ReturnMissing(option);
				}

				for (int i = 0; i < dependentObjects.Count; i++)
				{
					dependentObjects[i].Remove(chara);
				}

				if (meshObject != null)
				{
					chara.renderers.Remove(meshObject);
					UnityEngine.Object.Destroy(meshObject.gameObject);
				}
				if (unskinnedMeshObject != null)
				{
					chara.renderers.Remove(unskinnedMeshObject);
					UnityEngine.Object.Destroy(unskinnedMeshObject.gameObject);
					if (chara.hairCutter == this)
					{
						chara.hairCutter = null;
						chara.FixHairCutoff();
					}
				}
			}

			/// <summary>
			/// Returns true only when this node itself matches. Matching children are removed and
			/// unlinked here, and the result is false. Example: for A with children [B, C],
			/// removing B destroys B, leaves dependents as [C] and returns false.
			/// </summary>
			public bool RemoveOptionFromTree(CreatedCharacter chara, CharacterMeshOption option)
			{
				if (option == meshOption)
                {
					Remove(chara);
					return true;
				}
				for (int i = 0; i < dependentObjects.Count; i++)
				{
					if (dependentObjects[i].RemoveOptionFromTree(chara, option))
                    {
						dependentObjects.RemoveAt(i);
						// The index is stepped back so that the element shifted into slot i is not
						// skipped.
						i--;
					}
				}
				return false;
			}

			/// <summary>
			/// Skin options are left alone here, because ApplySkin sets their material. A slot is
			/// changed only if the renderer has more than matNum materials. For example, slot 1 on
			/// a renderer with one material does nothing.
			/// </summary>
			public void ChooseMat(int matNum, int matIndex, bool useHatDefault)
			{
				if (!meshOption.skin)
				{
					if (meshObject != null && meshObject.sharedMaterials.Length > matNum)
					{
						if (matNum == 0)
							chosenMat = matIndex;
						else if (matNum == 1)
							chosenMat2 = matIndex;
						else if (matNum == 2)
							chosenMat3 = matIndex;

                        // Slot 0 uses materialOptions, slot 1 uses materialOptions2, and any
                        // higher slot uses materialOptions3.
                        MaterialOption[] matOptions = matNum switch
                        {
                            0 => meshOption.materialOptions,
                            1 => meshOption.materialOptions2,
                            _ => meshOption.materialOptions3,
                        };

						List<Material> materialList = new List<Material>();
						// Shared materials are read and written so that changing one slot creates
						// no material instances.
						meshObject.GetSharedMaterials(materialList);
						materialList[matNum] = matOptions[matIndex].material;
						meshObject.SetSharedMaterials(materialList);

						if (dependentObjects.Count > 0)
						{
							// Only dependents flagged copyMatOption follow the same slot and
							// index.
							foreach (var dependent in dependentObjects)
							{
								if (dependent.meshOption.copyMatOption)
									dependent.ChooseMat(matNum, matIndex, useHatDefault);
							}
						}
					}
					if (unskinnedMeshObject != null && unskinnedMeshObject.sharedMaterials.Length > matNum)
					{
						chosenMat = matIndex;
						
                        // With useHatDefault set, materials come from the hat default's first
                        // list, matching the hat mesh the constructor instantiated.
                        MaterialOption[] matOptions = useHatDefault ? meshOption.hatDefault.materialOptions : matNum switch
                        {
                            0 => meshOption.materialOptions,
                            1 => meshOption.materialOptions2,
                            _ => meshOption.materialOptions3,
                        };

						List<Material> materialList = new List<Material>();
						unskinnedMeshObject.GetSharedMaterials(materialList);
						materialList[matNum] = matOptions[matIndex].material;
						unskinnedMeshObject.SetSharedMaterials(materialList);
					}
				}
			}

			/// <summary>
			/// Sets an instance material on skin options only, but always recurses so that skin
			/// dependents under non-skin options are reached.
			/// </summary>
			public void ApplySkin(Material newSkin)
			{
				if (meshOption.skin)
				{
					if (meshObject != null)
						meshObject.material = newSkin;
					if (unskinnedMeshObject != null)
						unskinnedMeshObject.material = newSkin;
				}

				foreach (var dependent in dependentObjects)
				{
					dependent.ApplySkin(newSkin);
				}
			}

			/// <summary>
			/// Walks from the bone up to the character root. At each ancestor found in the avatar
			/// skeleton, the point is carried into parent space as rotation*pos + position, giving
			/// the bone's rest-pose origin in character space. Ancestors not in the skeleton add
			/// nothing. The bone must be under chara.transform, or the walk runs past the root.
			/// </summary>
			Vector3 GetDefaultPosOfBone(CreatedCharacter chara, Transform bone)
			{
				Vector3 pos = Vector3.zero;

				while (bone != chara.transform)
				{
					if (chara.animator.avatar.humanDescription.skeleton.Any(x => x.name == bone.name))
					{
						var skeletonBone = chara.animator.avatar.humanDescription.skeleton.First(x => x.name == bone.name);
						pos = skeletonBone.rotation * pos;
						pos += skeletonBone.position;
					}
					bone = bone.parent;
				}

				return pos;
			}

			/// <summary>
			/// Depth-first search. Symbolic nodes never match, so a symbolic type is found only as
			/// a non-symbolic node somewhere in a tree.
			/// </summary>
			public ChosenOption FindOptionByTypeInTree(CharacterMeshOptionType type)
            {
				if (!meshOption.symbolic && meshOption.optionType == type)
					return this;
				foreach (var dependent in dependentObjects)
				{
					var found = dependent.FindOptionByTypeInTree(type);
					if (found != null)
						return found;
				}

				return null;
            }

			public void RebuildMissing(CreatedCharacter chara, CharacterMeshOption option)
			{
				// The option is added only where this node requires it and no dependent already
				// holds it, so repeated calls add no duplicates.
				if (meshOption.requiredOtherMeshes.Contains(option) && dependentObjects.Where(x => x.meshOption == option).Count() == 0)
				{
					bool hatMesh = option.hatDefault != null && (chara.hairCutter != null && chara.hairCutter.unskinnedMeshObject != null);

					var newOption = new ChosenOption(chara, option, false);

					var type = option.optionType;
					int matToCopyIndex = 0;
					// As in the constructor, the material index is copied from the root of the
					// same type when it fits the option's list, and otherwise 0 is used.
					if (chara.chosenOptions.ContainsKey(type) && chara.chosenOptions[type].chosenMat >= 0 && option.materialOptions.Length > chara.chosenOptions[type].chosenMat)
						matToCopyIndex = chara.chosenOptions[type].chosenMat;

					dependentObjects.Add(newOption);

					if (newOption.meshOption.materialOptions.Length > 0)
						newOption.ChooseMat(0, matToCopyIndex, hatMesh);
				}
				// This also walks into a node just created, so its own missing requirements are
				// filled.
				foreach (var dependent in dependentObjects)
				{
					dependent.RebuildMissing(chara, option);
				}
			}
		}

		private void Awake()
		{
			// A save whose appearance has no mesh options counts as empty, so Start applies the
			// default look instead.
			if (PlayerData.activeFile != null && PlayerData.activeFile.appearance != null && PlayerData.activeFile.appearance.meshOptions.Count > 0)
            {
				Generate(PlayerData.activeFile.appearance);
				generated = true;
			}
		}

		bool generated;

		void Start()
		{
			if (!generated)
			{
				// The default look is written into the active save, if there is one, so a later
				// GetChosenOptions starts from it.
				if (PlayerData.activeFile != null)
					PlayerData.activeFile.appearance = GameManager.instance.settings.defaultChara;
				Generate(GameManager.instance.settings.defaultChara);
			}
		}

		/// <summary>
		/// Throws if the type was never chosen, and can return null after a disallowed option
		/// removed the root.
		/// </summary>
		public ChosenOption GetChosenOption(CharacterMeshOptionType optionType)
        {
			return chosenOptions[optionType];
        }

		public int GetSkin()
        {
			return skinIndex;
        }

		public Color GetEyeColor()
        {
			return eyeColor;
        }

		/// <summary>
		/// Writes one entry for each catalog type. A symbolic type takes its material indices from
		/// whatever node of that type exists in any tree, and records the catalog's first entry as
		/// its mesh. Every non-symbolic type needs an entry in chosenOptions, and each array must
		/// be non-empty.
		/// </summary>
		public SerializeableChosenOptions GetChosenOptions()
		{
			List<SerializeableChosenOption> takenOptions = new List<SerializeableChosenOption>();

			foreach (var optionArray in options.options)
			{
				int matIndex;
                int matIndex2;
                int matIndex3;
				CharacterMeshOption meshOption;

				if (optionArray.Value[0].symbolic)
				{
					var option = FindOptionByType(optionArray.Key);
					matIndex = option.chosenMat;
					matIndex2 = option.chosenMat2;
					matIndex3 = option.chosenMat3;
					meshOption = options.options[optionArray.Key][0];
				}
                else
                {
					matIndex = chosenOptions[optionArray.Key].chosenMat;
					matIndex2 = chosenOptions[optionArray.Key].chosenMat2;
					matIndex3 = chosenOptions[optionArray.Key].chosenMat3;
					meshOption = chosenOptions[optionArray.Key].meshOption;
				}
                
				// The mesh index is the option's position in its catalog array, which is what
				// Generate reads back.
				int meshIndex = Array.IndexOf(options.options[meshOption.optionType], meshOption);
				takenOptions.Add(new SerializeableChosenOption(meshIndex, matIndex, matIndex2, matIndex3, meshOption.optionType));
			}
			
			return new SerializeableChosenOptions(takenOptions, skinIndex, eyeColor);
		}

		/// <summary>
		/// Rebuilds the whole look from saved indices. Old renderers are removed first, then each
		/// entry is chosen and its materials applied, and skin, mouth and iris are set afterwards.
		/// </summary>
		public void Generate(SerializeableChosenOptions newOptions)
        {
			generated = true;

			chosenOptions = new GenericDictionary<CharacterMeshOptionType, ChosenOption>();

			hairCutter = null;

			var meshes = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (var mesh in meshes)
			{
				// Destroy waits until the end of the frame and is not allowed outside play mode,
				// so edit-mode calls destroy at once.
				if (Application.isPlaying)
					Destroy(mesh.gameObject);
				else
					DestroyImmediate(mesh.gameObject);
			}

			foreach (var bone in referenceBones)
			{
				var others = bone.GetComponentsInChildren<MeshRenderer>();
				foreach (var other in others)
				{
					if (Application.isPlaying)
						Destroy(other.gameObject);
					else
						DestroyImmediate(other.gameObject);
				}
			}

			renderers.Clear();

			for (int i = 0; i < newOptions.meshOptions.Count; i++)
			{
				var meshOption = newOptions.meshOptions[i];
				var chosenOption = options.options[meshOption.optionType][meshOption.meshIndex];
				// Symbolic entries create nothing; they only carry material indices for a node of
				// that type that another option produced.
				if (!chosenOption.symbolic)
					ChooseOption(chosenOption.optionType, chosenOption);
				if (meshOption.materialIndex >= 0)
					ApplyMat(chosenOption, 0, meshOption.materialIndex);
				if (meshOption.materialIndex2 >= 0)
					ApplyMat(chosenOption, 1, meshOption.materialIndex2);
				if (meshOption.materialIndex3 >= 0)
					ApplyMat(chosenOption, 2, meshOption.materialIndex3);
			}
			// Applied after all options exist, so every skin part gets it; options chosen earlier
			// in the loop were created before any skin was set.
			ApplySkin(newOptions.skinIndex);

			var mouthOption = newOptions.meshOptions.FirstOrDefault(x => x.optionType == CharacterMeshOptionType.Mouth);
			if (mouthOption != null)
				ForceMouthMat(mouthOption.materialIndex);

			SetIrisColor(newOptions.eyeColor);

			// Rebinding lets the animator pick up the renderers and bones that were replaced.
			animator.Rebind();
		}

		public void ReturnMissing(CharacterMeshOption option)
        {
			foreach (var chosenOption in chosenOptions)
			{
				if (chosenOption.Value != null)
					chosenOption.Value.RebuildMissing(this, option);
			}
		}

		/// <summary>
		/// Picks element 0 of each non-symbolic type and skin 0. The dictionary is replaced without
		/// destroying renderers from any earlier choice.
		/// </summary>
		public void ChooseFirstOption()
		{
			chosenOptions = new GenericDictionary<CharacterMeshOptionType, ChosenOption>();
			foreach (var optionArray in options.options)
			{
				if (optionArray.Value.Length > 0 && !optionArray.Value[0].symbolic)
				{
					ChooseOption(optionArray.Key, optionArray.Value[0]);
				}
			}
			FixHairCutoff();
			ApplySkin(0);
		}

		public void ChooseOption(CharacterMeshOptionType optionType, CharacterMeshOption option)
		{
			int previousMatIndex = -1;
			int previousMatIndex2 = -1;
			int previousMatIndex3 = -1;
			foreach (CharacterMeshOption disOption in option.disallowedOtherMeshes)
			{
				// Keys are copied to an array because entries are set to null while looping. An
				// entry is nulled only when its root itself was the disallowed option.
				foreach (var key in chosenOptions.Keys.ToArray())
				{
					if (chosenOptions.ContainsKey(key) &&chosenOptions[key] != null && chosenOptions[key].RemoveOptionFromTree(this, disOption))
                    {
						chosenOptions[key] = null;
                    }
				}
			}
			
			if (chosenOptions.ContainsKey(optionType) && chosenOptions[optionType] != null)
			{
				// The old material is looked for by reference in the new option's list. Example:
				// if the old chosenMat was 2 with material M, and M sits at index 1 in the new
				// list, the new option starts with 1; if M is not there, it starts with 0.
				if (!option.skin && option.materialOptions != null && option.materialOptions.Length > 1)
				{
					Material oldMat = chosenOptions[optionType].chosenMat == -1 ? null : chosenOptions[optionType].meshOption.materialOptions[chosenOptions[optionType].chosenMat].material;
					if (oldMat != null)
					{
						var mats = option.materialOptions.Select((v, i) => (i, v)).Where(x => x.v.material == oldMat);
						if (mats.Count() > 0)
							previousMatIndex = mats.First().i;
					}
				}
				if (!option.skin && option.materialOptions2 != null && option.materialOptions2.Length > 1)
				{
					Material oldMat = chosenOptions[optionType].chosenMat2 == -1 ? null : chosenOptions[optionType].meshOption.materialOptions2[chosenOptions[optionType].chosenMat2].material;
					if (oldMat != null)
					{
						var mats = option.materialOptions2.Select((v, i) => (i, v)).Where(x => x.v.material == oldMat);
						if (mats.Count() > 0)
							previousMatIndex2 = mats.First().i;
					}
				}
				if (!option.skin && option.materialOptions3 != null && option.materialOptions3.Length > 1)
				{
					Material oldMat = chosenOptions[optionType].chosenMat3 == -1 ? null : chosenOptions[optionType].meshOption.materialOptions3[chosenOptions[optionType].chosenMat3].material;
					if (oldMat != null)
					{
						var mats = option.materialOptions3.Select((v, i) => (i, v)).Where(x => x.v.material == oldMat);
						if (mats.Count() > 0)
							previousMatIndex3 = mats.First().i;
					}
				}
				chosenOptions[optionType].Remove(this);
			}

			var newOption = new ChosenOption(this, option);
			newOption.ApplySkin(skin);
			// All three slots are set; ChooseMat skips any slot the new renderer lacks.
			if (option.materialOptions.Length > 0)
            {
				bool hatMatted = option.hatDefault != null && (hairCutter != null && hairCutter.unskinnedMeshObject != null);

				if (previousMatIndex >= 0)
					newOption.ChooseMat(0, previousMatIndex, hatMatted);
				else
					newOption.ChooseMat(0, 0, hatMatted);
				if (previousMatIndex2 >= 0)
					newOption.ChooseMat(1, previousMatIndex2, hatMatted);
				else
					newOption.ChooseMat(1, 0, hatMatted);
				if (previousMatIndex3 >= 0)
					newOption.ChooseMat(2, previousMatIndex3, hatMatted);
				else
					newOption.ChooseMat(2, 0, hatMatted);
			}

			// The key can already exist with a null value after a disallowed removal, so both
			// cases are handled.
			if (chosenOptions.ContainsKey(optionType))
				chosenOptions[optionType] = newOption;
			else
				chosenOptions.Add(optionType, newOption);

			if (option.optionType == CharacterMeshOptionType.Hair)
			{
				FixHairCutoff();
			}
			if (option.optionType == CharacterMeshOptionType.Eyes)
				UpdateIrisColor();
		}

		public void SetIrisColor(Color color)
        {
			eyeColor = color;
			UpdateIrisColor();
		}

		void UpdateIrisColor()
        {
			// The colour goes on the iris renderer's instance material; the iris option is
			// expected to have a skinned mesh.
			var iris = FindOptionByType(CharacterMeshOptionType.Iris);
			if (iris != null)
				iris.meshObject.material.SetColor("_IrisColor", eyeColor);
		}

		public void ApplySkin(int skinIndex)
        {
			this.skinIndex = skinIndex;
			// No range check: skinIndex must be valid for skinMaterialOptions.
			skin = options.skinMaterialOptions[skinIndex].material;
			
			foreach (var option in chosenOptions)
			{
				if (option.Value != null)
					option.Value.ApplySkin(skin);
			}
		}

		public void ApplyMat(CharacterMeshOption option, int matNum, int matIndex)
        {
			ChosenOption target = null;
			// A symbolic option is resolved through the trees by type. Otherwise only roots whose
			// meshOption is this exact option are searched, and the last match wins.
			if (option.symbolic)
            {
				target = FindOptionByType(option.optionType);
			}
            else
            {
				foreach (var chosenOption in chosenOptions)
				{
                    if (chosenOption.Value != null && chosenOption.Value.meshOption == option)
						target = chosenOption.Value;
				}
			}
				
			if (target != null)
            {
				bool hatMatted = option.hatDefault != null && (hairCutter != null && hairCutter.unskinnedMeshObject != null);

				target.ChooseMat(matNum, matIndex, hatMatted);

				if (option.optionType == CharacterMeshOptionType.Hair)
				{
					FixHairCutoff();
				}
				if (option.optionType == CharacterMeshOptionType.Eyes || option.optionType == CharacterMeshOptionType.Iris)
					UpdateIrisColor();
			}
        }

		/// <summary>
		/// Returns the first match in dictionary order, searching each root's tree.
		/// </summary>
		public ChosenOption FindOptionByType(CharacterMeshOptionType type)
        {
			foreach (var chosenOption in chosenOptions)
			{
				if (chosenOption.Value != null)
                {
					var checkedOption = chosenOption.Value.FindOptionByTypeInTree(type);
					if (checkedOption != null)
						return checkedOption;
				}
			}
			return null;
        }

		/// <summary>
		/// For each bone, every transform under rootBone is scanned and the last same-named one is
		/// kept. A bone with no match becomes null.
		/// </summary>
		void MapBones(SkinnedMeshRenderer renderer)
		{
			Transform[] newBones = new Transform[renderer.bones.Length];
			for (int i = 0; i < renderer.bones.Length; i++)
            {
				foreach (var bone in rootBone.GetComponentsInChildren<Transform>())
				{
					if (bone.name == renderer.bones[i].name)
                    {
						newBones[i] = bone;
					}
				}
			}
			renderer.bones = newBones;
		}
		
		/// <summary>
		/// Only hair with an unskinned mesh is handled. It is rebuilt so that the constructor picks
		/// the hat or normal mesh for the current cutter, its first material index is carried over,
		/// and then the cutting plane is set on the new material.
		/// </summary>
		public void FixHairCutoff()
		{
			if (!chosenOptions.ContainsKey(CharacterMeshOptionType.Hair))
				return;

			ChosenOption hair = chosenOptions[CharacterMeshOptionType.Hair];
			if (hair != null && hair.unskinnedMeshObject != null)
			{
				int prevMatIndex = hair.chosenMat;
				var newHair = new ChosenOption(this, chosenOptions[CharacterMeshOptionType.Hair].meshOption);
				bool hatMatted = newHair.meshOption.hatDefault != null && (hairCutter != null && hairCutter.unskinnedMeshObject != null);
				if (newHair.meshOption.materialOptions.Length > 0)
					newHair.ChooseMat(0, prevMatIndex, hatMatted);
				if (renderers.Contains(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject))
				{
					renderers.Remove(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject);
				}
				Destroy(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject.gameObject);
				chosenOptions[CharacterMeshOptionType.Hair] = newHair;
				hair = newHair;
				
				if (hairCutter != null && hairCutter.unskinnedMeshObject != null)
				{
					// The cutter's cutoff point and normal are in the cutter's local space. They
					// are moved to world space, then into the hair's local space, for the shader
					// properties.
					Vector3 hairCutPoint = hair.unskinnedMeshObject.transform.InverseTransformPoint(hairCutter.unskinnedMeshObject.transform.TransformPoint(hairCutter.meshOption.cutoffPoint));
					Vector3 hairCutNormal = hair.unskinnedMeshObject.transform.InverseTransformDirection(hairCutter.unskinnedMeshObject.transform.TransformDirection(hairCutter.meshOption.cutoffNormal));

					hair.unskinnedMeshObject.material.SetVector("_PlanePosition", hairCutPoint);
					hair.unskinnedMeshObject.material.SetVector("_PlaneNormal", hairCutNormal);
				}
				else
				{
					// With no cutter, the plane is put 100 units up the hair's local Y axis, well
					// away from the hair.
					hair.unskinnedMeshObject.material.SetVector("_PlanePosition", Vector3.up * 100f);
					hair.unskinnedMeshObject.material.SetVector("_PlaneNormal", Vector3.up);
				}
			}
		}
		
		/// <summary>
		/// Same rebuild as FixHairCutoff(), but the plane comes from the given hat. A non-null hat
		/// forces the hat variant of the hair mesh. Here a Nose entry must exist in chosenOptions.
		/// </summary>
		public void FixHairCutoff(Hat hat)
		{
			if (!chosenOptions.ContainsKey(CharacterMeshOptionType.Hair))
				return;

			ChosenOption hair = chosenOptions[CharacterMeshOptionType.Hair];
			if (hair != null && hair.unskinnedMeshObject != null)
			{
				int prevMatIndex = hair.chosenMat;
				var newHair = new ChosenOption(this, chosenOptions[CharacterMeshOptionType.Hair].meshOption, hat != null);
				bool hatMatted = newHair.meshOption.hatDefault != null && hat != null;
				if (newHair.meshOption.materialOptions.Length > 0)
					newHair.ChooseMat(0, prevMatIndex, hatMatted);
				if (renderers.Contains(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject))
				{
					renderers.Remove(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject);
				}
				Destroy(chosenOptions[CharacterMeshOptionType.Hair].unskinnedMeshObject.gameObject);
				chosenOptions[CharacterMeshOptionType.Hair] = newHair;
				hair = newHair;

				if (hat != null)
				{
					Vector3 hairCutPoint = hair.unskinnedMeshObject.transform.InverseTransformPoint(hat.transform.TransformPoint(hat.hatSO.hairCutoffPoint));
					Vector3 hairCutNormal = hair.unskinnedMeshObject.transform.InverseTransformDirection(hat.transform.TransformDirection(hat.hatSO.hairCutoffNormal));

					hair.unskinnedMeshObject.material.SetVector("_PlanePosition", hairCutPoint);
					hair.unskinnedMeshObject.material.SetVector("_PlaneNormal", hairCutNormal);
				}
                else
                {
					hair.unskinnedMeshObject.material.SetVector("_PlanePosition", Vector3.up * 100f);
					hair.unskinnedMeshObject.material.SetVector("_PlaneNormal", Vector3.up);
				}

				// The nose is hidden when the hat asks for it and shown again when there is no
				// hat.
				var nose = chosenOptions[CharacterMeshOptionType.Nose].meshObject;
				if (nose != null)
					nose.gameObject.SetActive(hat == null || !hat.hatSO.hideNose);
			}
		}

		/// <summary>
		/// Kept between calls so that the eye offset eases toward its target rather than jumping.
		/// </summary>
		float lastEyeOffset;
		float eyeSpeed = 1;

		/// <summary>
		/// The target's horizontal direction in character space sets a goal offset in [-0.15,
		/// 0.15]. Each call moves at most eyeSpeed*fixedDeltaTime toward it. Example: with
		/// fixedDeltaTime 0.02 and a target straight to the right, the offset climbs from 0 to 0.15
		/// over 8 calls.
		/// </summary>
		public void LookAt(Vector3 target)
		{
			var eyes = FindOptionByType(CharacterMeshOptionType.Iris);
			if (eyes != null)
			{
				Vector3 pos = transform.InverseTransformPoint(target);
				float offset = lastEyeOffset;
				offset = Mathf.MoveTowards(offset, pos.normalized.x * 0.15f, eyeSpeed * Time.fixedDeltaTime);
				eyes.meshObject.material.SetVector("_Offset", new Vector2(offset, 0));
				lastEyeOffset = offset;
			}
		}
		
		/// <summary>
		/// Sets slot 0 of whichever mouth node exists, without the hat-default materials.
		/// </summary>
		public void ForceMouthMat(int mat)
        {
			var mouth = FindOptionByType(CharacterMeshOptionType.Mouth);
			if (mouth != null)
			{
				mouth.ChooseMat(0, mat, false);
			}
		}
	}
}
