/*
 * Drives a physics-based player character. Each fixed step it reads move input, eases it toward
 * the target, bends it along shallow slopes and applies it as a velocity change. It then picks the
 * interaction trigger and the tree the player faces most. The blockers list is shared state: this
 * class and other components add themselves to suspend movement, turning, chopping and
 * interaction, and each must remove itself afterward. Ladder mode, death and tripping switch the
 * body between kinematic, animator-driven and force-driven movement.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using DG.Tweening;

public class PlayerController : MonoBehaviour
{
    public CharacterCreator.CreatedCharacter createdChara;
    /// <summary>
    /// accelerate is how fast the smoothed input vector may change per second in Move.
    /// raycastDistance is how far ahead AdjustForSlope probes, and maxStep is the largest rise it
    /// still follows.
    /// </summary>
    public float maxSpeed = 6f, acceleration = 10f, accelerate = 13f, raycastDistance = 0.5f, maxStep = 0.15f;
    public bool autoRespawn = true;
    public Rigidbody rb;
    public LayerMask raycastLayerMask;
    public DeathRagdoll ragdoll;
    public UnityEvent onDeath;
    public GameObject wornGlasses, fallingGlasses;
    public SkinnedMeshRenderer mouth, eyes;
    public Material deadEyes, deadMouth;
    private Vector3 lastMove = Vector3.zero;
    public float maxRotPerSecond = 360f;
    public float interactionFacingThreshold = 0.2f;
    public HeldAxe[] axes;
    public Transform axeHoldPos, axeHoldPosPuppet, puppetHand;
    [SerializeField] Transform hatPos;
    public Animator anim;
    public MMF_Player feedbacks;
    public static PlayerController instance;
    [System.NonSerialized]
    public bool dead = false;
    bool rootMotioning;
    [System.NonSerialized]
    public List<Object> blockers = new List<Object>();
    public bool blocked { get { return blockers.Count > 0; } }
    /// <summary>
    /// Added to the move only when longer than 0.2, and cleared on every Move, so it lasts a single
    /// step.
    /// </summary>
    private Vector3 impact = Vector3.zero;
    /// <summary>
    /// Cached in Start so Move can put it back after clearing the collider's material at rest.
    /// </summary>
    PhysicsMaterial physicsMat;
    public Collider col;

    void Awake()
    {
        // The most recent Awake wins, so with two players the static points at the last one
        // created.
        instance = this;
    }

    [System.NonSerialized]
    public bool usingGamepad;
    private List<InteractionTrigger> triggersInRange = new List<InteractionTrigger>();
    private List<Transform> treesInRange = new List<Transform>();

    [System.NonSerialized]
    public float speedMult = 1f;

    void Start()
    {
        // Resets the mixer's MusicPitch to 1, the value Kill raises.
        GameManager.instance.audioMixer.SetFloat("MusicPitch", 1f);
        physicsMat = col.material;
        // Handlers hang on started, so each press calls them once; OnDestroy detaches the same
        // handlers.
        InputSystem.actions.FindAction("Interact", false).started += Interact;
        InputSystem.actions.FindAction("Chop", false).started += Chop;
        GameManager.instance.cineCam.Target.TrackingTarget = transform;
        GameManager.instance.closeCam.Target.TrackingTarget = transform;
        // Makes the Cinemachine camera cut to the new target instead of blending from its old
        // state.
        GameManager.instance.cineCam.PreviousStateIsValid = false;
        moveAction = InputSystem.actions.FindAction("Move", false);

        // A negative index means no checkpoint. Otherwise it must be in range: checkpoint 2 needs
        // at least three entries.
        if (PlayerData.activeFile.checkpoint >= 0 && SceneStuff.inst != null && SceneStuff.inst.checkpoints.Length > PlayerData.activeFile.checkpoint)
        {
            rb.MovePosition(SceneStuff.inst.checkpoints[PlayerData.activeFile.checkpoint].respawnPt.position);
        }
        // -1 means no hat; other out-of-range values are treated by SetHat as removing the hat.
        if (PlayerData.activeFile.currentHat != -1)
        {
            SetHat(PlayerData.activeFile.currentHat);
        }
    }
    
    void OnDestroy() {
        InputSystem.actions.FindAction("Interact", false).started -= Interact;
        InputSystem.actions.FindAction("Chop", false).started -= Chop;
    }

    void Chop(InputAction.CallbackContext context)
    {
        // Blocked while a chop is running, because DoChop registers itself as a blocker.
        if (!blocked && activeAxe != null)
        {
            StartCoroutine(DoChop());
        }
    }

    IEnumerator DoChop()
    {
        blockers.Add(this);
        // The axe moves to the puppet's hand holder for the swing and back to axeHoldPos
        // afterward.
        activeAxe.transform.SetParent(axeHoldPosPuppet, false);
        // If Swing returns false there is no wait, so the blocker is lifted in the same frame.
        if (activeAxe.Swing())
        {
            anim.SetBool("holdAxe", true);
            anim.SetTrigger("chop");
            yield return new WaitForSeconds(0.5f);
        }
        // StopHoldingAxe may have cleared the axe during the half-second wait.
        if (activeAxe != null)
            activeAxe.transform.SetParent(axeHoldPos, false);
        blockers.Remove(this);
    }

    void FixedUpdate()
    {
        // Move still runs with zero input, so the smoothing brings the player to a stop rather
        // than freezing them.
        Vector2 moveInput = blocked || tripping ? Vector2.zero : moveAction.ReadValue<Vector2>();
        Vector3 move = new Vector3(moveInput.x, 0, moveInput.y);
        Move(move);
        ChooseInteract();
        FixEyes();
    }

    HeldAxe activeAxe;
    /// <summary>
    /// axeType indexes axes. Any axe already held is destroyed first, so only one exists at a time.
    /// </summary>
    public void HoldAxe(int axeType)
    {
        if (activeAxe != null)
        {
            Destroy(activeAxe.gameObject);
        }
        activeAxe = Instantiate(axes[axeType], axeHoldPos);
        activeAxe.transform.localPosition = Vector3.zero;
        activeAxe.transform.localRotation = Quaternion.identity;
        anim.SetBool("holdAxe", true);
    }

    /// <summary>
    /// With destroy false, the object is left in the scene and only the reference is dropped.
    /// </summary>
    public void StopHoldingAxe(bool destroy = true)
    {
        if (activeAxe != null)
        {
            if (destroy)
                Destroy(activeAxe.gameObject);
            anim.SetBool("holdAxe", false);
            activeAxe = null;
        }
    }

    /// <summary>
    /// Picks the tree whose flat direction has the largest dot product with forward above
    /// interactionFacingThreshold. At 0.2 that means within about 78° of facing. Otherwise the
    /// character looks one unit straight ahead.
    /// </summary>
    public void FixEyes()
    {
        Transform closest = null;
        if (treesInRange.Count > 0)
        {
            float biggestFacing = interactionFacingThreshold;
            // The loop runs backwards so RemoveAt on destroyed entries doesn't skip the next item.
            for (int i = treesInRange.Count - 1; i >= 0; i--)
            {
                if (treesInRange[i] == null)
                {
                    treesInRange.RemoveAt(i);
                    continue;
                }
                Transform tree = treesInRange[i];
                Vector3 rel = tree.position - transform.position;
                rel.y = 0f;
                rel.Normalize();
                float facing = Vector3.Dot(rel, transform.forward);
                if (facing > biggestFacing)
                {
                    closest = tree;
                    biggestFacing = facing;
                }
            }
        }
        if (closest == null)
        {
            createdChara.LookAt(transform.TransformPoint(Vector3.forward));
            return;
        }
        createdChara.LookAt(closest.position);
    }

    private Vector3 rootMotion = Vector3.zero;
    public void Move(Vector3 move)
    {
        if (!dead)
        {
            // On a ladder, forward input becomes vertical speed in units per second, with no
            // smoothing, turning or lastMove update.
            if (laddering)
            {
                anim.SetFloat("climbSpeed", move.z);
                rb.MovePosition(rb.position + Vector3.up * move.z * Time.fixedDeltaTime);
                return;
            }
            // Inside FixedUpdate, Time.deltaTime equals the fixed step. At 0.02 s and accelerate
            // 13, the vector moves 0.26 per step, so reaching full input from rest takes four
            // steps.
            move = Vector3.MoveTowards(lastMove, move, accelerate * Time.deltaTime);
            if (impact.magnitude > 0.2f)
            {
                move += impact;
            }
            impact = Vector3.zero;
            Vector3 finalMove = AdjustForSlope(move * maxSpeed * speedMult);
            // Animator root motion overrides the input velocity whenever it is non-zero. For
            // example, target (6,0,0) against velocity (2,-3,0) gives (4,0,0) once y is zeroed, so
            // gravity keeps control of vertical speed.
            Vector3 force = ((rootMotion.magnitude > 0f ? rootMotion : finalMove) - rb.linearVelocity);
            force.y = 0f;
            rb.AddForce(force, ForceMode.VelocityChange);
            // Reports the smoothed input length times speedMult, not world speed, so it stays in
            // 0..1 at normal speed.
            anim.SetFloat("speed", move.magnitude * speedMult);
            if (move.magnitude > 0f && !blocked)
            {
                Quaternion rotTarget = Quaternion.LookRotation(new Vector3(move.x, 0, move.z), Vector3.up);
                Quaternion nextRot = Quaternion.RotateTowards(transform.rotation, rotTarget, maxRotPerSecond * Time.fixedDeltaTime);
                transform.rotation = nextRot;
            }
            // The collider has no physics material while input is effectively zero, and gets the
            // cached one back once moving.
            col.material = move.magnitude < 0.001f ? null : physicsMat;
            lastMove = move;
        }
    }

    void Interact(InputAction.CallbackContext ctx)
    {
        // Called on every press, even when blocked or nothing is in range.
        GameManager.instance.SetInteractAction();
        if (!blocked && currentTrigger)
        {
            currentTrigger.Interact();
        }
    }

    Vector3 AdjustForSlope(Vector3 vel)
    {
        // The ray starts 1 unit above a point raycastDistance ahead and reaches maxStep below the
        // player's origin height. So 1 minus hit.distance is the ground's rise there. With maxStep
        // 0.15, a hit at 0.9 (rise 0.1) redirects the velocity toward the hit point at the same
        // speed; a hit at 0.8 (rise 0.2) leaves it unchanged.
        if (Physics.Raycast(transform.position + vel.normalized * raycastDistance + Vector3.up, Vector3.down, out RaycastHit hit, 1f + maxStep, raycastLayerMask, QueryTriggerInteraction.Ignore))
        {
            if (-(hit.distance - 1f) < maxStep)
            {
                // Move drops the y part of the force, so on a slope this mainly scales horizontal
                // speed by the slope's cosine.
                return (hit.point - transform.position).normalized * vel.magnitude;
            }
        }
        return vel;
    }

    /// <summary>
    /// Defining this callback lets the script take over root motion; the animator's velocity is
    /// only stored here for Move to apply.
    /// </summary>
    void OnAnimatorMove()
    {
        Vector3 rootMotion = anim.velocity;
        rootMotioning = rootMotion.magnitude > 0f;
        this.rootMotion = rootMotioning ? rootMotion : Vector3.zero;
    }

    public void Kill()
    {
        // The dead flag makes everything below run once. It also stops Move from steering the
        // body.
        if (!dead)
        {
            GameManager.instance.musicSource.pitch = 0.7f;
            // The reciprocal of the source pitch set above.
            GameManager.instance.audioMixer.SetFloat("MusicPitch", 1f / 0.7f);
            dead = true;
            if (mouth != null) mouth.material = deadMouth;
            if (eyes != null) eyes.material = deadEyes;
            // Falling glasses appear only if the worn pair was visible, and are unparented so they
            // stay in the world.
            if (fallingGlasses != null && wornGlasses != null && wornGlasses.activeInHierarchy)
            {
                fallingGlasses.transform.SetParent(null);
                fallingGlasses.SetActive(true);
            }
            if (wornGlasses != null)
                wornGlasses.SetActive(false);
            // Animator, physics body and collider are switched off so the ragdoll takes over the
            // pose.
            anim.enabled = false;
            rb.isKinematic = true;
            col.enabled = false;
            feedbacks.PlayFeedbacks();
            ragdoll.RagdollIn();
            onDeath.Invoke();
            if (autoRespawn)
            {
                GameManager.instance.Respawn();
            }
        }
    }

    public void Trip()
    {
        if (!tripping)
        {
            StartCoroutine(DoTrip());
        }
    }

    bool tripping;
    InputAction moveAction;
    
    IEnumerator DoTrip()
    {
        tripping = true;
        anim.SetTrigger("trip");
        // First waits for the trip trigger to move the animator out of "default", then one more
        // frame. It then holds input off until the state returns to "default".
        while (anim.GetCurrentAnimatorStateInfo(0).IsName("default"))
        {
            yield return null;
        }
        yield return null;
        rootMotioning = true;
        while (!anim.GetCurrentAnimatorStateInfo(0).IsName("default"))
        {
            yield return null;
        }
        rootMotioning = false;
        tripping = false;
    }

    InteractionTrigger currentTrigger;
    public void ChooseInteract()
    {
        // Cleared every call, so being blocked also hides the prompt.
        currentTrigger = null;
        if (!blocked && triggersInRange.Count > 0)
        {
            float biggestFacing = interactionFacingThreshold;
            for (int i = triggersInRange.Count - 1; i >= 0; i--)
            {
                // Destroyed or disabled triggers are dropped; otherwise the choice uses the same
                // facing rule as FixEyes.
                if (triggersInRange[i] == null || !triggersInRange[i].enabled)
                {
                    triggersInRange.RemoveAt(i);
                    continue;
                }
                InteractionTrigger trigger = triggersInRange[i];
                Vector3 rel = trigger.transform.position - transform.position;
                rel.y = 0f;
                rel.Normalize();
                float facing = Vector3.Dot(rel, transform.forward);
                if (facing > biggestFacing)
                {
                    currentTrigger = trigger;
                    biggestFacing = facing;
                }
            }
        }
        if (currentTrigger)
        {
            GameManager.instance.interactPrompt.Set(currentTrigger.transform, currentTrigger.promptLabel, currentTrigger.promptHeight);
        }
        else
        {
            GameManager.instance.interactPrompt.Hide();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        InteractionTrigger trigger = other.GetComponent<InteractionTrigger>();
        if (trigger && !triggersInRange.Contains(trigger))
        {
            triggersInRange.Add(trigger);
        }
        ChooseInteract();
        // Trees are tracked by their transforms, only for FixEyes' gaze target.
        if (other.tag == "Tree" & !treesInRange.Contains(other.transform))
        {
            treesInRange.Add(other.transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        InteractionTrigger trigger = other.GetComponent<InteractionTrigger>();
        if (trigger && triggersInRange.Contains(trigger))
        {
            triggersInRange.Remove(trigger);
        }
        ChooseInteract();
        if (other.tag == "Tree" && treesInRange.Contains(other.transform))
        {
            treesInRange.Remove(other.transform);
        }
    }

    public void DoGetItemPose()
    {
        // Turns to world yaw 180 over 0.3 s. The hands stay up until CancelItemPose.
        transform.DORotate(new Vector3(0f, 180f, 0f), 0.3f);
        anim.SetBool("handsUp", true);
    }

    public void CancelItemPose()
    {
        anim.SetBool("handsUp", false);
    }

    Hat hatInst;
    public void SetHat(int hat)
    {
        // A hat no longer under this player is left alone rather than destroyed.
        if (hatInst != null && hatInst.transform.IsChildOf(transform))
            Destroy(hatInst.gameObject);
        if (hat >= 0 && hat < GameManager.instance.settings.hats.Length)
        {
            hatInst = Instantiate(GameManager.instance.settings.hats[hat].prefab, hatPos);
            hatInst.transform.localPosition = Vector3.zero;
            hatInst.transform.localRotation = Quaternion.identity;
            createdChara.FixHairCutoff(hatInst);
        }
        else
            createdChara.FixHairCutoff(null);
    }

    public void DropHead()
    {
        StartCoroutine(DoHeadDrop());
    }

    IEnumerator DoHeadDrop()
    {
        // Blocks input for 1.3 s in all: the drop holds for one second, and control returns 0.3 s
        // into the one-second blend back.
        anim.CrossFade("sigh_head_drop", 0.1f);
        blockers.Add(this);
        yield return new WaitForSeconds(1f);
        anim.CrossFade("default", 1f);
        yield return new WaitForSeconds(0.3f);
        blockers.Remove(this);
    }

    bool laddering = false;
    /// <summary>
    /// Makes the body kinematic and root-motion driven. Over 0.25 s it tweens the player to face
    /// along the ladder's forward and to stand 0.5 units behind its pivot on x and z, keeping the
    /// height.
    /// </summary>
    public void StartLaddering(Ladder ladder)
    {
        laddering = true;
        anim.SetBool("onLadder", true);
        anim.applyRootMotion = true;
        rb.isKinematic = true;
        Vector3 lookTarget = transform.position + ladder.transform.forward;
        transform.DOLookAt(lookTarget, 0.25f);
        Vector3 moveTarget = ladder.transform.position + ladder.transform.forward * -0.5f;
        transform.DOMoveX(moveTarget.x, 0.25f, false);
        transform.DOMoveZ(moveTarget.z, 0.25f, false);
    }

    public void StopLaddering()
    {
        // Undoes every switch made in StartLaddering, so Move returns to force-driven walking.
        laddering = false;
        anim.SetBool("onLadder", false);
        anim.applyRootMotion = false;
        rb.isKinematic = false;
    }
}
