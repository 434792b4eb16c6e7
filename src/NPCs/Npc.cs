/*
 * Base behaviour for NavMeshAgent-driven characters, built around a state enum and one To* method
 * per state. Each To* method sets the state, stops or releases the agent and asks for a matching
 * animation clip. Update then acts on that state: facing the target while saluting, steering
 * toward it while chasing, and testing for a sword hit while attacking. Update also counts down
 * the speech-bubble timer and turns the bubble canvas toward the camera. The detection helpers
 * combine a distance test, a layer-mask test and a head-height line of sight. Subclasses call
 * base.Start and base.Update before running their own logic, and Start expects a Player-tagged
 * object to exist.
 */
using Radial;
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace NPCs {
    [RequireComponent(typeof(NavMeshAgent))]
    public abstract class Npc : MonoBehaviour {
        public enum NpcState { Idle, Salute, Waiting, Chase, Attack, Return, Walk }

        [Header("States")]
        [SerializeField] private NpcState currentNpcState = NpcState.Idle;

        [Header("NPC Settings")]
        public float awarenessRange = 5f;
        public float chaseRange = 10f;
        public float attackRange = 1f;
        public float chaseDuration = -1f;

        [Header("Movement Settings")]
        public float chaseSpeed = 6f;
        public float walkSpeed = 3.5f;

        /// <summary>
        /// Lets PlayAnimationForState skip repeat requests for the same state. It starts as Idle,
        /// so an Idle request without forceReplay plays nothing until some other state has been
        /// animated.
        /// </summary>
        private NpcState _lastAnimatedState = NpcState.Idle;

        [Header("Combat")]
        [SerializeField] private float swordRange = 2f;

        [Header("Detection Settings")]
        public Transform target;
        public LayerMask playerLayer;
        public LayerMask obstacleLayer;

        [Header("Animation")]
        [SerializeField] private Animator animator;
        public string currentClipName;

        public NpcState CurrentNpcState => currentNpcState;

        [Header("UI Display")]
        [SerializeField] private TextMeshProUGUI dialogueText;
        [SerializeField] private Image emojiImage;
        [SerializeField] private GameObject uiPanel;
        [SerializeField] private Transform uiCanvas;
        /// <summary>
        /// Fallback lifetime in seconds, used by the Show methods whenever they are passed a
        /// duration of zero or less.
        /// </summary>
        [SerializeField] private float displayDuration = 3f;

        protected NavMeshAgent agent;
        private float displayTimer;
        private bool isDisplayingUI;
        private Camera mainCamera;
        
        private Outline outline;
        public Outline OutlineComponent => outline;

        [Header("Player Reference")]
        protected Player.MimicSkinsController playerSkinsController;
        protected MimicAnimationController playerAnimationController;

        /// <summary>
        /// Player lookups run first, and GetComponent is called on the found object directly, so a
        /// missing Player-tagged object fails here.
        /// </summary>
        protected virtual void Start() {
            var playerObject = GameObject.FindGameObjectWithTag("Player");
            playerSkinsController = playerObject.GetComponent<Player.MimicSkinsController>();
            playerAnimationController = playerObject.GetComponent<MimicAnimationController>();
            agent = GetComponent<NavMeshAgent>();

            // mainCamera is not serialized, so this always caches Camera.main; Update uses it only
            // as a null check before reading Camera.main again.
            if (mainCamera == null) {
                mainCamera = Camera.main;
            }

            HideUI();

            // GetOrAddComponent reuses an existing Outline or adds one. It starts disabled, with
            // white colour and width 2, until something enables it through OutlineComponent.
            outline = transform.GetOrAddComponent<Outline>();
            outline.enabled = false;
            outline.OutlineColor = Color.white;
            outline.OutlineWidth = 2f;
        }

        protected virtual void Update() {
            if (currentNpcState == NpcState.Salute) {
                FindTarget();
                if (target != null) {
                    FaceTarget(target.position);
                }
            }
            else if (currentNpcState == NpcState.Chase) {
                // The destination is reset every frame at chaseSpeed, so the agent keeps tracking
                // a moving player.
                if (FindTarget()) {
                    agent.speed = chaseSpeed;
                    agent.SetDestination(target.position);
                }
            }
            else if (currentNpcState == NpcState.Attack) {
                // Runs every frame in Attack, so TakeDamage is called on each frame the player is
                // within swordRange and not yet IsDead.
                CheckSwordHit();
            }

            // The countdown only runs while a bubble is showing; when it reaches zero the whole
            // panel is hidden.
            if (isDisplayingUI) {
                displayTimer -= Time.deltaTime;
                if (displayTimer <= 0f) {
                    HideUI();
                }
            }

            if (uiCanvas != null && mainCamera != null) {
                // Copying the camera's rotation keeps the bubble parallel to the screen, whichever
                // way the NPC faces.
                uiCanvas.rotation = Camera.main.transform.rotation;
            }
        }

        private void CheckSwordHit() {
            if (target == null) {
                return;
            }

            float distanceToPlayer = Vector3.Distance(transform.position, target.position);

            if (distanceToPlayer <= swordRange) {
                // A target without PlayerExtendedController gives null and takes no damage.
                var playerStatus = target.GetComponent<PlayerExtendedController>();
                if (playerStatus != null && !playerStatus.IsDead) {
                    playerStatus.TakeDamage();
                    ShowRandomDeathText();
                }
            }
        }

        private void ShowRandomDeathText() {
            string[] deathTexts = {
                "Another day, another victim!",
                "Should've stayed home!",
                "Justice is served!",
                "The law has been upheld!",
                "Another criminal dealt with!",
                "You chose poorly!"
            };
            int index = Random.Range(0, deathTexts.Length);
            ShowText(deathTexts[index], 5f);
        }

        /// <summary>
        /// Lines are chosen by the player's active skin, with a generic set for any other skin.
        /// Random.Range with ints excludes the upper bound, so the four Player lines give an index
        /// from 0 to 3.
        /// </summary>
        protected void ShowRandomGoAwayText(Player.SkinType activeSkin) {
            List<string> texts = new();

            if (activeSkin == Player.SkinType.Commoner) {
                texts.Add("Please, leave me be!");
                texts.Add("WHO are you?");
                texts.Add("Have you seen what the king is wearing today?");
            }
            else if (activeSkin == Player.SkinType.Racoon) {
                texts.Add("Must have been the wind.");
                texts.Add("Damned raccoons!");
                texts.Add("Get lost, furball!");
            }
            else if (activeSkin == Player.SkinType.Cook) {
                texts.Add("What's on the menu today?");
                texts.Add("You smell like trouble!");
                texts.Add("I wish I could cook up a way to make you leave!");
            }
            else if (activeSkin == Player.SkinType.Player) {
                texts.Add("Get out of here, imposter!");
                texts.Add("You don't belong here!");
                texts.Add("You look suspicious!");
                texts.Add("Kids these days...");
            }
            else {
                texts.Add("Begone, stranger!");
                texts.Add("I don't like your face!");
                texts.Add("I don't trust you!");
            }

            int index = Random.Range(0, texts.Count);
            ShowText(texts[index], 4f);
        }

        /// <summary>
        /// Each To* method follows the same pattern: set the state, then touch the agent only when
        /// it is on the NavMesh. Setting isStopped on an agent that is off the mesh is an error in
        /// Unity.
        /// </summary>
        public virtual void ToIdle() {
            currentNpcState = NpcState.Idle;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = true;
            }
            PlayAnimationForState(NpcState.Idle, "Idle", false);
        }

        /// <summary>
        /// A new salute line is shown on every call, even when the state was already Salute.
        /// </summary>
        public virtual void ToSalute() {
            currentNpcState = NpcState.Salute;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = true;
            }
            PlayAnimationForState(NpcState.Salute, "Salute");
            ShowRandomSaluteText();
        }

        protected void ShowRandomSaluteText() {
            string[] saluteTexts = {
                "Have you changed your hair?",
                "You look different today..",
                "Hmmm, something is off today",
                "The hair smells different...",
                "Is that a new hairstyle?",
                "Damn, you look good today!",
                "Are you the new recruit?",
                "You must be the new guy!",
                "At ease, comrade!"
            };
            int index = Random.Range(0, saluteTexts.Length);
            ShowText(saluteTexts[index]);
        }

        /// <summary>
        /// Releases the agent so the per-frame SetDestination in Update can move it, and announces
        /// the chase with a five-second line.
        /// </summary>
        public virtual void ToChase() {
            currentNpcState = NpcState.Chase;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = false;
            }
            PlayAnimationForState(NpcState.Chase, "Run");
            ShowRandomChaseText();
        }

        private void ShowRandomChaseText() {
            string[] chaseTexts = {
                "I knew something was off about you!",
                "Halt! You are under arrest!",
                "You there! Stop right now!",
                "Stop right there, you criminal scum!",
                "Get back where you came from!",
                "You're not fooling anyone!",
                "Ain't nobody got time for this!",
            };
            int index = Random.Range(0, chaseTexts.Length);
            ShowText(chaseTexts[index], 5f);
        }

        public virtual void ToAttack() {
            currentNpcState = NpcState.Attack;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = true;
            }
            PlayAnimationForState(NpcState.Attack, "Slash");
        }

        /// <summary>
        /// No clip name is given, so the state is recorded and currentClipName becomes null without
        /// any Animator call.
        /// </summary>
        public virtual void ToWaiting() {
            currentNpcState = NpcState.Waiting;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = true;
            }
            PlayAnimationForState(NpcState.Waiting);
        }

        public virtual void ToReturn() {
            currentNpcState = NpcState.Return;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = false;
            }
            PlayAnimationForState(NpcState.Return, "Walk");
        }

        public virtual void ToWalk() {
            currentNpcState = NpcState.Walk;
            if (agent != null && agent.isOnNavMesh) {
                agent.isStopped = false;
            }
            PlayAnimationForState(NpcState.Walk, "Walk");
        }

        /// <summary>
        /// Looks up the tagged player only while target is empty. A target that is already assigned
        /// is kept as is, even if it is not the player.
        /// </summary>
        protected bool FindTarget() {
            if (target == null) {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null) {
                    target = player.transform;
                }
            }

            return target != null;
        }

        /// <summary>
        /// True only when all three tests pass: the distance is under attackRange, the target's
        /// layer bit is set in playerLayer, and no obstacleLayer collider lies between points 1.5
        /// units above each position. For example, a target on layer 8 gives 1 &lt;&lt; 8 = 256,
        /// which must be included in the mask.
        /// </summary>
        public virtual bool CheckPlayerInRange() {
            FindTarget();
            if (target == null) {
                return false;
            }

            float distanceToTarget = Vector3.Distance(transform.position, target.position);

            if (distanceToTarget < attackRange && (1 << target.gameObject.layer & playerLayer.value) != 0) {
                Vector3 npcPos = transform.position + Vector3.up * 1.5f;
                Vector3 targetPos = target.position + Vector3.up * 1.5f;

                if (!Physics.Linecast(npcPos, targetPos, obstacleLayer)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same three tests as CheckPlayerInRange, but measured against awarenessRange.
        /// </summary>
        public virtual bool CheckPlayerDetection() {
            FindTarget();
            if (target == null) {
                return false;
            }

            float distanceToTarget = Vector3.Distance(transform.position, target.position);

            if (distanceToTarget < awarenessRange && (1 << target.gameObject.layer & playerLayer.value) != 0) {
                Vector3 npcPos = transform.position + Vector3.up * 1.5f;
                Vector3 targetPos = target.position + Vector3.up * 1.5f;

                if (!Physics.Linecast(npcPos, targetPos, obstacleLayer)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A request is skipped when the state matches the last animated one, unless forceReplay is
        /// set. forceReplay restarts the clip on layer 0 from normalized time 0. A null or empty
        /// clip still updates the bookkeeping, so later requests for that state are skipped too.
        /// </summary>
        protected void PlayAnimationForState(NpcState state, string clipName = null, bool forceReplay = false) {
            if (animator == null) {
                return;
            }

            if (!forceReplay && _lastAnimatedState == state) {
                return;
            }

            if (!string.IsNullOrEmpty(clipName)) {
                if (forceReplay) {
                    animator.Play(clipName, 0, 0f);
                }
                else {
                    animator.Play(clipName);
                }
            }

            currentClipName = clipName;
            Debug.Log($"{gameObject.name} Playing animation: {currentClipName}");

            _lastAnimatedState = state;
        }

        /// <summary>
        /// Height is dropped so the NPC only turns around its vertical axis. A squared length of
        /// 0.0001, which is 0.01 units, skips LookRotation when the target is directly above, below
        /// or on top of the NPC.
        /// </summary>
        protected void FaceTarget(Vector3 targetPosition) {
            Vector3 directionToTarget = targetPosition - transform.position;
            directionToTarget.y = 0;

            if (directionToTarget.sqrMagnitude <= 0.0001f) {
                return;
            }

            transform.rotation = Quaternion.LookRotation(directionToTarget);
        }

        /// <summary>
        /// normalizedTime counts whole loops on layer 0, so a value of 1 or more means Slash has
        /// played through at least once. The check is false outside the Attack state.
        /// </summary>
        public bool IsAttackAnimationComplete() {
            if (animator == null || currentNpcState != NpcState.Attack) {
                return false;
            }

            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            return stateInfo.IsName("Slash") && stateInfo.normalizedTime >= 1f;
        }

        /// <summary>
        /// Same test as IsAttackAnimationComplete, applied to the Salute state and its Salute clip.
        /// </summary>
        public bool IsSaluteAnimationComplete() {
            if (animator == null || currentNpcState != NpcState.Salute) {
                return false;
            }

            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            return stateInfo.IsName("Salute") && stateInfo.normalizedTime >= 1f;
        }

        public NpcState GetCurrentState() {
            return currentNpcState;
        }

        protected Animator GetAnimator() {
            return animator;
        }

        /// <summary>
        /// Shows text only, hiding any emoji. Each call restarts the timer, so a new line replaces
        /// the old one; for example, the default -1 gives displayDuration, which is 3 seconds.
        /// </summary>
        public void ShowText(string text, float duration = -1f) {
            if (uiPanel != null) {
                uiPanel.SetActive(true);
            }
            if (dialogueText != null) {
                dialogueText.text = text;
                dialogueText.gameObject.SetActive(true);
            }
            if (emojiImage != null) {
                emojiImage.gameObject.SetActive(false);
            }

            isDisplayingUI = true;
            displayTimer = duration > 0 ? duration : displayDuration;
        }

        /// <summary>
        /// Mirror of ShowText: shows only the sprite and hides the text.
        /// </summary>
        public void ShowEmoji(Sprite emojiSprite, float duration = -1f) {
            if (uiPanel != null) {
                uiPanel.SetActive(true);
            }
            if (emojiImage != null) {
                emojiImage.sprite = emojiSprite;
                emojiImage.gameObject.SetActive(true);
            }
            if (dialogueText != null) {
                dialogueText.gameObject.SetActive(false);
            }

            isDisplayingUI = true;
            displayTimer = duration > 0 ? duration : displayDuration;
        }

        /// <summary>
        /// Shows both parts, sharing one timer.
        /// </summary>
        public void ShowTextAndEmoji(string text, Sprite emojiSprite, float duration = -1f) {
            if (uiPanel != null) {
                uiPanel.SetActive(true);
            }
            if (dialogueText != null) {
                dialogueText.text = text;
                dialogueText.gameObject.SetActive(true);
            }
            if (emojiImage != null) {
                emojiImage.sprite = emojiSprite;
                emojiImage.gameObject.SetActive(true);
            }

            isDisplayingUI = true;
            displayTimer = duration > 0 ? duration : displayDuration;
        }

        /// <summary>
        /// Clearing isDisplayingUI stops the countdown in Update until the next Show call.
        /// </summary>
        public void HideUI() {
            if (uiPanel != null) {
                uiPanel.SetActive(false);
            }
            if (dialogueText != null) {
                dialogueText.gameObject.SetActive(false);
            }
            if (emojiImage != null) {
                emojiImage.gameObject.SetActive(false);
            }

            isDisplayingUI = false;
            displayTimer = 0f;
        }

        /// <summary>
        /// Yellow marks awareness, blue marks chase and red marks attack, all centred on the NPC.
        /// </summary>
        private void OnDrawGizmos() {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, awarenessRange);
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, chaseRange);
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, attackRange);
        }
    }
}
