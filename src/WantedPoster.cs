/*
 * Builds a poster portrait from a character's appearance by cloning a prototype renderer once per
 * matching poster sprite. Each chosen option is looked up in the option table by type and mesh
 * index, and its poster elements are filtered by material index, put into draw order and tinted by
 * skin or hair colour. A world SpriteRenderer prototype is used when set, otherwise a UI Image
 * prototype. Clones are tracked so the next Generate call destroys them first; with autoGenerate
 * on, Start generates from the active file's appearance one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WantedPoster : MonoBehaviour
{
    [SerializeField] CharacterCreator.CharacterOptions options;
    [SerializeField] SpriteRenderer protoSprite;
    [SerializeField] Image protoImage;
    [SerializeField] bool autoGenerate = true;

    /// <summary>
    /// Clones from the last Generate call, destroyed and cleared at the start of the next.
    /// </summary>
    List<GameObject> sprites = new List<GameObject>();

    private void Start() {
        if(autoGenerate) {
            StartCoroutine(GenerateOnDelay());
        }
    }

    IEnumerator GenerateOnDelay() {
        // Waits one frame before reading the active file's appearance.
        yield return null;
        Generate();
    }

    public void Generate() {
        Generate(PlayerData.activeFile.appearance);
    }
    public void Generate(CharacterCreator.SerializeableChosenOptions appearance) {
        foreach(GameObject go in sprites) {
            Destroy(go);
        }
        sprites.Clear();

        foreach (CharacterCreator.SerializeableChosenOption sco in appearance.meshOptions) {
            // Skips null entries and options whose type has no entry in the option table.
            if (sco != null && options != null && options.options != null && options.options.ContainsKey(sco.optionType)) {
                CharacterCreator.CharacterMeshOption[] meshOptions = options.options[sco.optionType];
                if (meshOptions != null) {
                    CharacterCreator.CharacterMeshOption meshOption = meshOptions[sco.meshIndex];
                    if (meshOption != null) {
                        foreach (CharacterCreator.PosterElement pe in meshOption.posterElements) {
                            if(pe.sprite != null) {
                                // A negative matIndex shows the element with any material;
                                // otherwise it shows only with the chosen one.
                                if (pe.matIndex < 0 || pe.matIndex == sco.materialIndex) {
                                    if (protoSprite != null) {
                                        SpriteRenderer newRend = Instantiate(protoSprite, protoSprite.transform.position, protoSprite.transform.rotation);
                                        newRend.transform.SetParent(transform);
                                        newRend.sprite = pe.sprite;
                                        newRend.sortingOrder = pe.sortingOrder;
                                        newRend.gameObject.SetActive(true);
                                        // Copied after parenting, since SetParent keeps world
                                        // scale and would otherwise alter the local scale under
                                        // this object.
                                        newRend.transform.localScale = protoSprite.transform.localScale;

                                        sprites.Add(newRend.gameObject);

                                        // Heads take the skin colour at skinIndex, and hair or
                                        // facial hair take the hair colour at the chosen material
                                        // index; other types keep the prototype's colour.
                                        if (meshOption.optionType == CharacterCreator.CharacterMeshOptionType.Head) {
                                            Color c = options.posterSkinOptions[appearance.skinIndex];
                                            newRend.color = c;
                                        } else if (meshOption.optionType == CharacterCreator.CharacterMeshOptionType.Hair ||
                                            meshOption.optionType == CharacterCreator.CharacterMeshOptionType.FacialHair) {
                                            Color c = options.posterHairOptions[sco.materialIndex];
                                            newRend.color = c;
                                        }
                                    } else {
                                        Image newRend = Instantiate(protoImage, protoImage.transform.position, protoImage.transform.rotation);
                                        newRend.transform.SetParent(transform);
                                        newRend.sprite = pe.sprite;
                                        // UI images draw in hierarchy order, so sortingOrder
                                        // becomes the sibling index; for example, 0 puts the
                                        // element first, drawn beneath later siblings.
                                        newRend.transform.SetSiblingIndex(pe.sortingOrder);
                                        newRend.gameObject.SetActive(true);
                                        newRend.transform.localScale = protoImage.transform.localScale;

                                        sprites.Add(newRend.gameObject);

                                        if (meshOption.optionType == CharacterCreator.CharacterMeshOptionType.Head) {
                                            Color c = options.posterSkinOptions[appearance.skinIndex];
                                            newRend.color = c;
                                        } else if (meshOption.optionType == CharacterCreator.CharacterMeshOptionType.Hair ||
                                            meshOption.optionType == CharacterCreator.CharacterMeshOptionType.FacialHair) {
                                            Color c = options.posterHairOptions[sco.materialIndex];
                                            newRend.color = c;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
