/*
 * A UI button for one character material choice. Set wires its press to
 * CharacterCreatorUI.ChooseMaterial with the material number and index. For options that are not
 * allowed, selecting the button starts a one-time fall instead. The fall swaps in a random tree
 * sprite, disables the button, and flips and drops it off-screen with DOTween. One frame later it
 * moves the EventSystem selection to a neighbouring selectable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CharacterCreator
{
    public class MaterialOptionButton : MonoBehaviour
    {
        public Image iconHolder;
        public CustomButton btn;
        public Image background;
        public Image treeImage;
        public Sprite[] treeSpriteOptions;
        public GameObject selectedGlow;
        public int matIndex;
        /// <summary>
        /// Never reset, so Fall starts the fall coroutine at most once per button.
        /// </summary>
        bool fallen;
        public void Set(CharacterCreatorUI ui, Sprite icon, int matIndex, bool allowed, int matNum = 0)
        {
            this.matIndex = matIndex;
            iconHolder.sprite = icon;
            btn.onPress.AddListener(() => { ui.ChooseMaterial(matNum, matIndex); });
            if (!allowed)
            {
                btn.onSelect.AddListener(Fall);
            }
        }

        private void Fall()
        {
            if (!fallen)
            {
                fallen = true;
                StartCoroutine(DoFall());
            }
        }

        IEnumerator DoFall()
        {
            // pick a random tree image
            var img = treeSpriteOptions[Random.Range(0, treeSpriteOptions.Length)];
            treeImage.sprite = img;
            btn.enabled = false;
            btn.transform.DORotate(Vector3.right * 180f, 0.5f);
            btn.transform.DOMoveY(-5000f, 1f).SetEase(Ease.InQuad);
            // After one frame, tries the neighbours left, up, right, then down, and selects the
            // first one found.
            yield return null;
            // find a new selection to switch to
            var s = btn.FindSelectableOnLeft();
            if (s == null)
                s = btn.FindSelectableOnUp();
            if (s == null)
                s = btn.FindSelectableOnRight();
            if (s == null)
                s = btn.FindSelectableOnDown();
            if (s != null && s.gameObject != null)
            {
                EventSystem.current.SetSelectedGameObject(s.gameObject);
            }
        }
    }
}
