/*
 * Runs the in-game pause menu. Toggle flips showing and either freezes time, adds this menu to the
 * player's blockers and opens the first page, or undoes all of that. The To* methods switch
 * between the first, hat, settings and quit-confirm pages, and each selects a default control for
 * controller navigation. Start builds one hat button per saved hat state, and RefreshHatStates
 * pushes save data into those buttons. TreeBtn closes the menu and runs DoAttack on the
 * GameManager, which flies a UI tree at the player's screen position and kills the player on
 * contact.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] private GameObject firstMenu;
    [SerializeField] private GameObject quitConfirmMenu;
    [SerializeField] private Selectable defaultBtn;
    [SerializeField] private GameObject hatMenu;
    [SerializeField] private HatBtn hatDefaultBtn;
    public SettingsMenu settingsMenu;
    [SerializeField] private Selectable settingsDefaultBtn;
    [SerializeField] private Selectable quitConfirmDefaultBtn;
    [SerializeField] private Transform hatList;
    [SerializeField] private HatBtn hatBtnPrefab;
    [SerializeField] private TMP_Text coinCount;
    [Header("Tree Button")]
    [SerializeField] private RectTransform attackTree;
    [SerializeField] private RectTransform windUpPos;
    [SerializeField] private float windUpTime = 1f;
    [SerializeField] private float waitTime = 1f;
    [SerializeField] private float attackSpeed = 1000f;
    [SerializeField] private float attackLife = 3f;
    [SerializeField] private float hitForce = 2000f;
    /// <summary>
    /// One button per entry of the active save's hatStates, in the same order, so index i in
    /// RefreshHatStates pairs hat i in settings with button i.
    /// </summary>
    List<HatBtn> hatBtns = new();
    /// <summary>
    /// Kept in step with Show and Hide; ToMainMenu clears it by hand because it calls Hide
    /// directly.
    /// </summary>
    [System.NonSerialized] public bool showing;
    /// <summary>
    /// Where attackTree sat before TreeBtn reparents it; DoAttack restores these three values when
    /// it ends.
    /// </summary>
    private Vector3 treeStartLocalPos;
    private Transform treeStartParent;
    private Vector3 treeStartScale;
    
    private void Start()
    {
        // Recorded before anything moves the tree, so DoAttack can put it back.
        treeStartLocalPos = attackTree.localPosition;
        treeStartParent = attackTree.parent;
        treeStartScale = attackTree.localScale;
        hatDefaultBtn.menu = this;
        // The count comes from the active save, so a save file must be loaded before this menu
        // starts.
        for (int i = 0; i < PlayerData.activeFile.hatStates.Length; i++)
        {
            HatBtn btn = Instantiate(hatBtnPrefab, hatList);
            btn.menu = this;
            hatBtns.Add(btn);
        }
        RefreshHatStates();
    }

    public void RefreshHatStates()
    {
        for (int i = 0; i < PlayerData.activeFile.hatStates.Length; i++)
        {
            // Each button gets the hat definition, its saved state and whether it is the worn hat;
            // with the default currentHat of -1, no button is marked worn.
            hatBtns[i].Set(GameManager.instance.settings.hats[i], PlayerData.activeFile.hatStates[i], PlayerData.activeFile.currentHat == i);
        }
    }

    public void Toggle()
    {
        showing = !showing;
        if (showing)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void Show()
    {
        // The null-conditional lets the menu open in a scene with no player; Hide removes the same
        // blocker entry.
        PlayerController.instance?.blockers.Add(this);
        // A timeScale of 0 halts scaled time and physics until Hide sets it back to 1.
        Time.timeScale = 0;
        firstMenu.SetActive(true);
        defaultBtn.Select();
        GameManager.instance.interactPrompt.Hide();
    }

    private void Hide()
    {
        PlayerController.instance?.blockers.Remove(this);
        Time.timeScale = 1;
        firstMenu.SetActive(false);
        hatMenu.SetActive(false);
        settingsMenu.gameObject.SetActive(false);
        quitConfirmMenu.SetActive(false);
        // Clearing the selection leaves no button focused once every panel is hidden.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void ToFirstMenu()
    {
        firstMenu.SetActive(true);
        settingsMenu.gameObject.SetActive(false);
        hatMenu.SetActive(false);
        quitConfirmMenu.SetActive(false);
        defaultBtn.Select();
    }

    public void ToHatMenu()
    {
        RefreshHatStates();
        coinCount.text = $"Coins: {PlayerData.activeFile.coinCount}";
        firstMenu.SetActive(false);
        hatMenu.SetActive(true);
        hatDefaultBtn.button.Select();
    }

    public void ToSettingsMenu()
    {
        firstMenu.SetActive(false);
        settingsMenu.gameObject.SetActive(true);
        settingsDefaultBtn.Select();
    }

    public void ToQuitConfirm()
    {
        firstMenu.SetActive(false);
        quitConfirmMenu.SetActive(true);
        quitConfirmDefaultBtn.Select();
    }

    public void ToMainMenu()
    {
        // Because Hide is called directly rather than through Toggle, showing is cleared here;
        // Hide also puts timeScale back to 1 before scene 0 loads.
        showing = false;
        Hide();
        SceneManager.LoadScene(0);
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void WishlistLink()
    {
        Application.OpenURL("https://store.steampowered.com/app/4171850/Trees_Hate_You");
    }

    public void TreeBtn()
    {
        attackTree.gameObject.SetActive(true);
        // Reparented to this object, keeping its world position; DoAttack later returns it to
        // treeStartParent.
        attackTree.SetParent(transform, true);
        // Toggle closes the menu here, which sets timeScale back to 1 so that WaitForSeconds and
        // the tweens advance.
        Toggle();
        // Started on the GameManager rather than this component, so the coroutine keeps running
        // even if this object is deactivated.
        GameManager.instance.StartCoroutine(DoAttack());
    }

    private IEnumerator DoAttack()
    {
        // The wind-up takes windUpTime, and the attack starts waitTime after it ends.
        attackTree.DOAnchorPos(windUpPos.anchoredPosition, windUpTime);
        attackTree.DOScale(windUpPos.localScale, windUpTime);
        yield return new WaitForSeconds(windUpTime + waitTime);
        bool hit = false;
        // The point one unit above the player is projected to the screen, then taken into this
        // transform's local space, and compared against the tree's anchoredPosition.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, PlayerController.instance.transform.position + Vector3.up);
        Vector2 playerAnchorPos = transform.InverseTransformPoint(screenPoint);
        // diff is fixed at launch, so the tree flies in a straight line toward where the player
        // was and does not follow them.
        Vector2 diff = playerAnchorPos - attackTree.anchoredPosition;
        // Runs for attackLife seconds; at attackSpeed 1000 and attackLife 3 the tree covers about
        // 3000 units and keeps going past the target.
        for (float t = 0; t < attackLife; t += Time.deltaTime)
        {
            attackTree.anchoredPosition += diff.normalized * attackSpeed * Time.deltaTime;
            // Coming within 50 units of the captured target counts as a hit; the hit flag limits
            // Kill, the push and the impact effect to one time.
            if (!hit && Vector2.Distance(attackTree.anchoredPosition, playerAnchorPos) < 50)
            {
                PlayerController.instance.Kill();
                // diff becomes a Vector3 with z 0, so the push follows the on-screen direction
                // along world x and y.
                PlayerController.instance.ragdoll.AddForce(diff.normalized * hitForce);
                Instantiate(GameManager.instance.impactEffect, PlayerController.instance.transform.position + Vector3.up, Quaternion.identity);
                hit = true;
            }
            yield return null;
        }
        // Hierarchy, position and scale are restored so that TreeBtn can run again from the same
        // start.
        attackTree.gameObject.SetActive(false);
        attackTree.SetParent(treeStartParent);
        attackTree.localPosition = treeStartLocalPos;
        attackTree.localScale = treeStartScale;
    }

}
