/*
 * Drives a side-scrolling runner each frame: it reads touch or button input, turns it into jump,
 * glide and slide flags, folds those into a carried gravity vector and moves a CharacterController
 * along positive x, speeding up over time. Until WalkStart sets started, Update only schedules
 * newspaper page turns on a random timer. KillPlayer swaps the animated body for a ragdoll, spawns
 * physics copies of the umbrella and briefcase, and ends the round through GameManager. Revive
 * then lifts and fades that ragdoll until GameManager.ReviveLiftComplete, and reinit re-runs setup
 * on a runner that drops in from above.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Runner : MonoBehaviour
{
    public GameManager gameManager;
    public MainCamera mainCamera;
    /// <summary>
    /// Prefabs spawned as loose physics props when the player dies; brollyOpened picks the open or
    /// closed umbrella model.
    /// </summary>
    public GameObject BrollyClosedModel;
    public GameObject BrollyOpenModel;
    public GameObject BriefcaseModel;
    /// <summary>
    /// Live props that KillPlayer destroys after copying their position and rotation to the spawned
    /// models.
    /// </summary>
    public GameObject Briefcase;
    public GameObject Brolly;
    /// <summary>
    /// BrolleyOpenClose keeps exactly one of these two collider sets active.
    /// </summary>
    public GameObject BrollyClosedColliders;
    public GameObject BrollyOpenColliders;
    private bool brollyOpened;

    /// <summary>
    /// Base speed along x in units per second; after the tutorial it grows by walkAccelaration each
    /// second up to walkSpeedMax, so 2.5 reaches 10 after (10 - 2.5) / 0.05 = 150 seconds.
    /// </summary>
    public float walkSpeed                  = 2.5f;
    public float walkSpeedMax               = 10f;
    private float animationSpeedMult = 10f;
    public float walkAccelaration           = 0.05f;

    /// <summary>
    /// A jump replaces the whole gravity vector with this, adding 2 to forward speed and 14 upward.
    /// </summary>
    private Vector3 jumpVec                 = new Vector3(2f, 14f, 0);
    /// <summary>
    /// Per-second change to gravity: x always drains extra forward push back toward zero, and y is
    /// applied only while airborne, so a 14 jump stops rising after 14 / 36.5 ≈ 0.38 s.
    /// </summary>
    private Vector3 gravityVec              = new Vector3(-1f, -36.5f, 0);
    /// <summary>
    /// While gliding and falling, the vertical speed is held at this value instead of growing.
    /// </summary>
    private float floatSpeed                = -0.85f;

    public Transform spine1_loResSpine1;
    public SkinnedMeshRenderer skinnedMeshRenderer;
    private Texture currentSkinTexture;

    public AudioClip[] jumpSounds;
    public AudioClip[] clearThroatSounds;
    public AudioClip[] deathSounds;
    public AudioClip[] negativeResultSounds;
    public AudioClip[] positiveResultSounds;
    public AudioClip[] slideSounds;
    public AudioClip[] leftFootSounds;
    public AudioClip[] rightFootSounds;
    public AudioClip[] leftFootInvincibleSounds;
    public AudioClip[] rightFootInvincibleSounds;
    public AudioClip[] brollySounds;
    public AudioClip[] coinSounds;

    /// <summary>
    /// Added to walkSpeed both in the movement velocity and in the animator's walkSpeed parameter.
    /// </summary>
    public float walkSpeedModifier          = 0;

    public bool alive                       = true;
    private bool started                    = false;
    private bool obstacleManagerStarted     = false;

    private bool isJumping                  = false;
    /// <summary>
    /// Jump request from JumpAndGlide; Update consumes it only on a grounded frame once doJumpTimer
    /// has run out, then blocks another jump for doJumpTimeout seconds.
    /// </summary>
    private bool doJump                     = false;
    private float doJumpTimer               = 0;
    private float doJumpTimeout             = 0.1f;
    private bool isGliding                  = false;
    private bool isSliding                  = false;
    /// <summary>
    /// One-frame request from Slide that Update turns into a forward push of slideSpeed and a reset
    /// of slideTimer.
    /// </summary>
    private bool doSlide                    = false;
    /// <summary>
    /// Counts down while the slide is held; at zero the slide ends and slideCancel stops a
    /// still-held touch from restarting it until every finger lifts.
    /// </summary>
    private float slideTimer                = 0f;
    private float slideTimeout              = 0.8f;
    private bool slideCancel                = false;
    private bool slideHeld                  = false;
    private float slideSpeed                = 2f;

    private bool touchMode                  = false;
    /// <summary>
    /// Holds whether Restart was released on the Start frame so that release does not also reload
    /// the level; the first started frame clears it.
    /// </summary>
    private bool enterPressed;
    /// <summary>
    /// True while the jump input is held; it limits a held touch to one JumpAndGlide and is
    /// required for a fall to turn into a glide.
    /// </summary>
    private bool jumpTouch                  = false;
    private bool iPhoneMode                 = false;
    private bool androidMode                = false;

    private float normalCameraOffset;
    public int totalCoins                   = 0;

    /// <summary>
    /// While on, KillPlayer does nothing and Update holds the player at or above the y recorded
    /// when the mode was toggled.
    /// </summary>
    private bool headStartMode              = false;
    private float headStartY;

    private float footstepMasterVolume      = 0.7f;

    /// <summary>
    /// Stands in for CharacterController.isGrounded while the head-start floor is holding the
    /// player up.
    /// </summary>
    private bool forceGrounded              = false;

    /// <summary>
    /// Blocks KillPlayer, but unlike invincibility_mode it does not make collisions push obstacles
    /// away.
    /// </summary>
    public bool INVINCIBILITY_MODE_OVERRIDE = false;
    public bool invincibility_mode          = false;
    /// <summary>
    /// False while inside a NoMovement trigger, which clears held jump and slide input every frame.
    /// </summary>
    private bool controlsOn                 = true;

    private int currentAnimWalkNum          = 0;
    private int currentAnimWalkRepeats      = 0;
    private int currentAnimWalkMaxRepeats   = 3;

    /// <summary>
    /// Seconds until the next idle page turn; it starts at zero, so the first idle frame turns a
    /// page.
    /// </summary>
    private float nextNewspaperPageTurn     = 0f;

    public GameObject Newspaper;

    /// <summary>
    /// Sources by index: 0 plays voice, jump, slide and death clips, 1 right footsteps, 2 left
    /// footsteps, 3 umbrella sounds and 4 coins.
    /// </summary>
    [NonSerialized]
    public AudioSource[] audioSources;
    /// <summary>
    /// Child rigidbodies, kept kinematic while the animator drives the body and made dynamic by
    /// KillPlayer for the ragdoll.
    /// </summary>
    private Rigidbody[] boneRig;
    /// <summary>
    /// Movement for the current frame, rebuilt each frame as walk speed plus gravity; KillPlayer
    /// reuses it to launch the ragdoll.
    /// </summary>
    [NonSerialized]
    public Vector3 velocity                 = Vector3.zero;
    /// <summary>
    /// Carried non-walking velocity (jump impulse, slide push and falling speed) that persists
    /// between frames.
    /// </summary>
    protected Vector3 gravity               = Vector3.zero;
    protected CharacterController charController;
    protected Animator animator;
    public int distanceTraveled;

    /// <summary>
    /// World position of centerHelper, shared statically and refreshed in Start and on every
    /// started frame.
    /// </summary>
    public static Vector3 centerPosition;
    public GameObject centerHelper;
    private int currentTextureNum;

    public ParticleSystem[] SlowMoParticleSystems;
    public ParticleSystem[] InvincibleParticleSystemsLeft;
    public ParticleSystem[] InvincibleParticleSystemsRight;
    public ParticleSystem[] CoinMagnetParticleSystems;
    public ParticleSystem[] SlideParticleSystem;

    public Texture invincibleSkinTexture;
    /// <summary>
    /// Once the powerup timer drops below this, the skin alternates; with frequency 0.2 Time.time %
    /// 0.2 above 0.1 shows the normal skin, so each skin shows for 0.1 s.
    /// </summary>
    private float skinFlashSeconds          = 3f;
    private float skinFlashFrequency        = 0.2f;

    public GameObject ragdollBrolly;
    public GameObject ragdollBriefcase;

    public bool reviving                    = false;
    public Shader reviveShader;
    private float reviveLiftTimer;
    private float reviveLiftTime            = 2f;
    private bool startRan                   = false;
    /// <summary>
    /// Set by reinit; it zeroes horizontal movement and pauses speed-up until the runner lands on
    /// Ground or the head-start floor.
    /// </summary>
    private bool inReviveFall               = false;

    public float initialPositionX;

    public GameObject blobShadow;
    /// <summary>
    /// Offset from the spine bone to the shadow; Update reuses its x and z and leaves the shadow's
    /// own y alone.
    /// </summary>
    public Vector3 blobShadowOrigin;

    /// <summary>
    /// reinit calls Start directly and Unity also calls it, so startRan lets the setup run only on
    /// whichever call comes first.
    /// </summary>
    private void Start()
    {
        if (!startRan) {

            blobShadowOrigin = blobShadow.transform.position - this.spine1_loResSpine1.transform.position;

            startRan = true;
            initialPositionX = this.transform.position.x;

            Debug.Log("Android");
            touchMode       = true;
            androidMode     = true;
            enterPressed    = Input.GetButtonUp("Restart");

            ToggleSlowMoParticles(false);
            ToggleInvincibleParticles(false);
            ToggleCoinMagnetParticles(false);

            audioSources    = GetComponents<AudioSource>();
            // Source 4 is the coin source.
            audioSources[4].volume = 0.6f;

            charController  = GetComponent<CharacterController>();
            animator        = GetComponent<Animator>();
            boneRig         = gameObject.GetComponentsInChildren<Rigidbody>();

            normalCameraOffset = Camera.main.transform.position.x - transform.position.x;

            // Kinematic bones without gravity let the animator and CharacterController move the
            // body until KillPlayer frees them.
            foreach (Rigidbody rig in boneRig) {
                rig.isKinematic = true;
                rig.useGravity  = false;
            }

            // Any value other than 1 means closed, so the runner starts with the closed-umbrella
            // colliders.
            BrolleyOpenClose(0);

            UpdateCenterPosition();
        }
    }

    /// <summary>
    /// Loads Runner/Skins/&lt;texture&gt; from Resources and remembers it so ResetTexture, the
    /// invincibility flash and the ragdoll props can reapply it.
    /// </summary>
    public void SetTexture(string texture) {

        currentSkinTexture = (Texture)Resources.Load("Runner/Skins/" + texture);
        skinnedMeshRenderer.material.SetTexture("_MainTex", currentSkinTexture);
    }

    public void ResetTexture() {

        skinnedMeshRenderer.material.SetTexture("_MainTex", currentSkinTexture);
    }

    /// <summary>
    /// The floor height is recorded from the current y even when the mode is being switched off.
    /// </summary>
    public void ToggleHeadStartMode(bool onOff) {

        headStartMode = onOff;
        headStartY = this.transform.position.y;

        if (headStartMode) {

            ChangeLayersRecursively(transform, 11);

        } else {

            ChangeLayersRecursively(transform, 8);
        }
    }

    /// <summary>
    /// Also sets the root Rigidbody mass to 10 while invincible and 1 otherwise.
    /// </summary>
    public void ToggleInvincible(bool onOff) {

        invincibility_mode = onOff;

        this.GetComponent<Rigidbody>().mass = onOff ? 10 : 1;
    }

    /// <summary>
    /// Depth-first over the whole hierarchy below trans, including trans itself.
    /// </summary>
    private void ChangeLayersRecursively(Transform trans, int layerIndex) {

        trans.gameObject.layer = layerIndex;
        
        foreach(Transform child in trans) {

            ChangeLayersRecursively(child, layerIndex);
        }
    }

    public void ToggleSlowMoParticles(bool onOff) {

        ToggleParticles(SlowMoParticleSystems, onOff);
    }

    public void ToggleInvincibleParticles(bool onOff) {

        ToggleParticles(InvincibleParticleSystemsLeft, onOff);
        ToggleParticles(InvincibleParticleSystemsRight, onOff);
    }

    public void ToggleCoinMagnetParticles(bool onOff) {

        ToggleParticles(CoinMagnetParticleSystems, onOff);
    }

    private void ToggleParticles(ParticleSystem[] particleSystems, bool onOff) {

        // A null array, such as an unassigned inspector field, is left alone.
        if (particleSystems != null) {
            foreach (ParticleSystem particles in particleSystems) {
                particles.enableEmission = onOff;
            }
        }
    }

    /// <summary>
    /// Order matters: timers and the revive lift run first, then input sets the jump and slide
    /// flags that the gravity step below reads in the same frame, and only then is the controller
    /// moved.
    /// </summary>
    private void Update()
    {       
        if (blobShadow) {

            blobShadow.transform.position = new Vector3(spine1_loResSpine1.transform.position.x + blobShadowOrigin.x,
                                                        blobShadow.transform.position.y,
                                                        spine1_loResSpine1.transform.position.z + blobShadowOrigin.z);
        }

        if (doJumpTimer > 0) {
            doJumpTimer -= Time.deltaTime;
        }

        if (reviving) {

            // Dividing by timeScale counts the lift in real seconds, so at timeScale 0.5 the
            // halved deltaTime is doubled back.
            if (reviveLiftTimer >= 0) {
                
                this.spine1_loResSpine1.rigidbody.AddForce(new Vector3(0, 300, 0));
                reviveLiftTimer -= Time.deltaTime / Time.timeScale;
                
                // The body fades only in the second half of the lift: with reviveLiftTime 2 its
                // alpha is timer / 2 * 2, so timer 1 gives 1 and timer 0.5 gives 0.5.
                if (reviveLiftTimer < reviveLiftTime / 2) {

                    Color transparent = new Color(1, 1, 1, reviveLiftTimer / (reviveLiftTime) * 2);
                    skinnedMeshRenderer.material.SetColor("_Color", transparent);
                }

                // The props fade over the whole lift instead, so timer 1.5 gives alpha 0.75.
                Color semiTransparent = new Color(1, 1, 1, reviveLiftTimer / (reviveLiftTime));

                ragdollBrolly.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.SetColor("_Color", semiTransparent);
                ragdollBriefcase.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.SetColor("_Color", semiTransparent);

            } else {

                // Called on each later frame for as long as reviving stays true.
                gameManager.ReviveLiftComplete();
            }
        }

        if (started) {

            if (!enterPressed && Input.GetButtonUp("Restart")) {

                Restart();

            } else {

                enterPressed = false;
            }

            if (alive) {

                if (controlsOn) {

                    // Touches on the left half of the screen jump and those on the right half
                    // slide; with Screen.width 1080, x below 540 jumps.
                    if (touchMode) {

                        slideHeld = false;
                        int touchCount = 0;

                        if (gameManager.controlTouch) {

                            foreach (Touch touch in Input.touches) {

                                // A finger lifted this frame no longer counts, so releasing the
                                // last one brings touchCount to zero.
                                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) {

                                    touchCount++;

                                    if (touch.position.x < Screen.width / 2) {

                                        if (!jumpTouch) {

                                            jumpTouch = true;
                                            JumpAndGlide();
                                            // A jump touch cancels a slide, and a slide touch
                                            // cancels a glide.
                                            UnSlide();
                                        }

                                    } else if (!slideCancel) {

                                        slideHeld = true;
                                        Slide();
                                        UnGlide();
                                    }
                                }
                            }
                        }

                        // With no finger down, all held actions end and both latches reset so the
                        // next press acts again.
                        if (touchCount == 0) {

                            UnSlide();
                            UnGlide();

                            slideCancel = false;
                            jumpTouch = false;
                        }

                    } else {

                        if (Input.GetButtonDown("Duck")) {

                            slideHeld = true;
                            Slide();
                        }

                        if (Input.GetButtonUp("Duck")) {

                            slideHeld = false;
                            UnSlide();
                        }

                        if (Input.GetButtonDown("Jump")) {
                            jumpTouch = true;
                            JumpAndGlide();
                        }

                        if (Input.GetButtonUp("Jump")) {
                            jumpTouch = false;
                            UnGlide();
                        }
                    }

                } else {

                    // Clearing the held flags stops the slide timer and keeps a fall from turning
                    // into a glide.
                    jumpTouch   = false;
                    slideHeld   = false;
                }

                // A fresh slide restarts the timer; a held slide counts it down, so a slide lasts
                // at most slideTimeout seconds.
                if (doSlide) {

                    slideTimer = slideTimeout;

                } else if (slideHeld && slideTimer > 0) {

                    slideTimer -= Time.deltaTime;

                    if (slideTimer <= 0) {

                        slideHeld = false;
                        slideCancel = true;
                        UnSlide();
                    }
                }

                // velocity is rebuilt from walk speed each frame, while gravity carries what is
                // left of jumps, slides and falls.
                velocity = new Vector3(walkSpeed + walkSpeedModifier, 0f, 0f);

                // Apply gravity
                gravity.x += gravityVec.x * Time.deltaTime;
                // The extra forward push drains at 1 per second and stops at zero, so a slide push
                // of 2 lasts 2 seconds unless the grounded branch clears it first.
                if (gravity.x < 0) {
                    gravity.x = 0;
                }

                if (!charController.isGrounded && !forceGrounded) {

                    isJumping = true;

                    float lastGravityY = gravity.y;
                    gravity.y += gravityVec.y * Time.deltaTime;

                    // A glide starts only on the frame the vertical speed falls through -6 while
                    // jump is held; after a 14 jump that is about (14 + 6) / 36.5 ≈ 0.55 s in.
                    if (jumpTouch && lastGravityY > -6 && gravity.y <= -6) {
                        Debug.Log("lastGravityY: " + lastGravityY);
                        Debug.Log("gravity.y: " + gravity.y);
                        isGliding = true;
                    }

                    // While still rising, gravity.y is left alone; once it turns negative, it is
                    // pinned at floatSpeed.
                    if (isGliding && gravity.y < 0) {
                        gravity.y = floatSpeed;
                    }

                } else {

                    // A queued jump fires only when grounded and off cooldown, and it replaces the
                    // whole vector, including any fall speed.
                    if (doJump && doJumpTimer <= 0) {

                        gravity = jumpVec;

                        doJump = false;
                        doJumpTimer = doJumpTimeout;

                    } else if (doSlide) {

                        gravity.x = slideSpeed;

                        doSlide = false;

                    } else {

                        // Without a slide, landing drops the leftover forward push; while sliding
                        // it keeps draining.
                        if (!isSliding) {
                            gravity.x = 0;
                        }

                        isJumping = false;
                    }

                    // Any grounded frame ends a glide.
                    isGliding = false;
                }

                // Apply gravity to velocity
                velocity += gravity;

                animator.SetBool("jump", isJumping);
                animator.SetBool("glide", isGliding);
                animator.SetFloat("yVel", velocity.y);
                animator.SetFloat("yPos", charController.transform.position.y);

                // During the revive drop only vertical motion is kept, so the runner falls
                // straight down.
                if (inReviveFall) {
                    velocity = new Vector3(0, velocity.y, velocity.z);
                }
                
                // Move takes a displacement, so velocity is scaled by the frame time.
                charController.Move(velocity * Time.deltaTime);

                animator.SetFloat("walkSpeed", walkSpeed + walkSpeedModifier);

                //walk faster over time
                if (!inReviveFall && gameManager.tutorialCompleted) {
                    walkSpeed += walkAccelaration * Time.deltaTime;
                    if (walkSpeed > walkSpeedMax) {
                        walkAccelaration = 0;
                        walkSpeed = walkSpeedMax;
                    }
                }
                
                // Whole units from the start x, floored, so 12.7 gives 12 and -0.3 gives -1.
                distanceTraveled = (int)Mathf.Floor((transform.localPosition.x - initialPositionX));

                // Pins the runner to the z = 0 plane after collisions push it sideways.
                if (transform.position.z != 0) {
                    transform.position = new Vector3(transform.position.x, transform.position.y, 0);
                }

                // At or below the recorded height, the runner is snapped back to it and treated as
                // grounded, which also ends a revive drop.
                if (headStartMode && this.transform.position.y <= headStartY) {

                    forceGrounded = true;

                    inReviveFall = false;
                    
                    this.transform.position = new Vector3(this.transform.position.x, headStartY, this.transform.position.z);
                    
                } else {
                    
                    forceGrounded = false;
                }
            }

            // Runs once, on the first started frame, whether or not the runner is alive.
            if (!obstacleManagerStarted) {

                obstacleManagerStarted = true;
                gameManager.IntroComplete();
            }

            // Flashing begins only when less than skinFlashSeconds remain on the powerup; before
            // that the invincible skin is shown steadily.
            if (invincibility_mode) {
                if (gameManager.PowerupTimer < skinFlashSeconds) {
                    skinnedMeshRenderer.material.SetTexture("_MainTex", Time.time % (skinFlashFrequency) > skinFlashFrequency / 2 ? currentSkinTexture : invincibleSkinTexture);
                } else {
                    skinnedMeshRenderer.material.SetTexture("_MainTex", invincibleSkinTexture);
                }
            }
            
            UpdateCenterPosition();

        } else {

            // Before the run starts, page turns come at random intervals; NewspaperPageTurned
            // schedules the next one.
            nextNewspaperPageTurn -= Time.deltaTime;

            if (nextNewspaperPageTurn <= 0) {
                NewspaperPageTurn();
            }
        }

        // Slide dust is emitted only while the runner is alive and sliding.
        foreach (ParticleSystem particles in SlideParticleSystem) {
            particles.enableEmission = alive && isSliding;
        }
    }

    /// <summary>
    /// Picks walk 0 or 1 at random (the int Range excludes 2); the same walk drawn again adds a
    /// repeat, and on the third repeat the other walk is forced, so 0 drawn three more times after
    /// 0 gives 1.
    /// </summary>
    private void pickNewWalkNum(int fromWalkNum = 0) {

        int randomNum = UnityEngine.Random.Range(0, 2);
        int lastWalkNum = currentAnimWalkNum;

        if (currentAnimWalkNum != randomNum) {

            currentAnimWalkNum = randomNum;

        } else {

            currentAnimWalkRepeats++;

            if (currentAnimWalkRepeats >= currentAnimWalkMaxRepeats) {

                currentAnimWalkNum = currentAnimWalkNum == 0 ? 1 : 0;
            }
        }

        // The animator is told of every change of walk, picked or forced, and the repeats start
        // again.
        if (currentAnimWalkNum != lastWalkNum) {

            currentAnimWalkRepeats = 0;
            animator.SetInteger("walkNum", currentAnimWalkNum);
        }
    }

    private void UpdateCenterPosition()
    {
        // Other classes read this static copy instead of holding a reference to the helper.
        centerPosition = centerHelper.transform.position;
    }

    public void GameStart() {

        animator.SetTrigger("GameStart");
        Newspaper.GetComponent<Animator>().SetTrigger("GameStart");
    }

    public void WalkStart() {

        started = true;
    }

    public void StandingUp() {

        mainCamera.GoToIntroCamera();
    }

    private void Restart() {
        // Reloading the current scene resets every field to its starting state.
        Application.LoadLevel(Application.loadedLevelName);
    }

    /// <summary>
    /// Turns this runner into the revived player: it takes over the manager and camera, drops from
    /// y 11 with inReviveFall set, runs setup, and restarts walking with the Revived animation.
    /// </summary>
    public void reinit(GameManager newGameManager, MainCamera newMainCamera, Vector3 newPosition, float newInitialPositionX, float newWalkSpeed, float newWalkAccelaration,
                        Transform newSpine1_loResSpine1, GameObject newBlobShadow, Vector3 newBlobShadowOrigin,
                        AudioClip[] newLeftFootInvincibleSounds, AudioClip[] newRightFootInvincibleSounds,
                        AudioClip[] newNegativeResultSounds) {

        gameManager     = newGameManager;

        mainCamera      = newMainCamera;
        mainCamera.target = this.transform;

        walkSpeed       = newWalkSpeed;
        walkAccelaration = newWalkAccelaration;

        inReviveFall    = true;

        this.transform.position = new Vector3(newPosition.x, 11, 0);

        Start();

        // Set after Start, because Start records the current x and would otherwise reset the
        // distance count.
        initialPositionX = newInitialPositionX;

        WalkStart();

        animator.SetTrigger("Revived");
    }

    /// <summary>
    /// Any non-Ground contact kills the player unless invincible; while invincible it pushes the
    /// other body away with force scaled by its mass, so light and heavy bodies get the same change
    /// in speed.
    /// </summary>
    void OnCollisionEnter(Collision collision) {

        if (!collision.gameObject.CompareTag("Ground")) {

            if (!invincibility_mode) {

                KillPlayer(collision.gameObject);

            } else {

                collision.rigidbody.AddExplosionForce(50 * collision.rigidbody.mass, this.transform.position, 5, 0);
            }
        }
    }

    /// <summary>
    /// Every coin is counted, but a sound plays only when source 4 is idle, so rapid pickups do not
    /// stack clips.
    /// </summary>
    public void CoinCollect(Vector3 coinPosition) {

        totalCoins++;

        if (!audioSources[4].isPlaying) {
            audioSources[4].PlayOneShot(coinSounds[Random.Range(0, coinSounds.Length)]);
        }
    }

    /// <summary>
    /// Contacts with anything other than Ground stop colliding with the controller from then on;
    /// landing on Ground ends a revive drop and starts a slide that was held in the air, since
    /// Slide needs a grounded runner.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit) {

        if (!hit.gameObject.CompareTag("Ground")) {

            Physics.IgnoreCollision(charController.collider, hit.collider);

        } else {

            inReviveFall = false;

            if (slideHeld) {
                Slide();
            }
        }
    }

    /// <summary>
    /// Starts the revive; Update applies the lift and fade while reviveLiftTimer counts down from
    /// reviveLiftTime.
    /// </summary>
    public void Revive() {

        reviving = true;
        ChangeLayersRecursively(this.transform, 11);
        skinnedMeshRenderer.material.shader = reviveShader;
        ragdollBrolly.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.shader = reviveShader;
        ragdollBriefcase.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.shader = reviveShader;
        reviveLiftTimer = reviveLiftTime;
    }

    void OnTriggerEnter(Collider other) {

        if (other.gameObject.CompareTag("NoMovement")) {

            controlsOn = false;
            UnGlide();
            UnSlide();
            slideHeld = false;
            //block all movement controls

        } else if (other.gameObject.CompareTag("KillPlayer")) {

            KillPlayer();

        } else if (alive && other.gameObject.CompareTag("TutorialTrigger")) {

            gameManager.TutorialChallengeEnded(true);

        } else if (other.transform.parent && other.transform.parent.name == "t_ministry_street") {

            mainCamera.GoToOutsideCamera();
        }
    }

    void OnTriggerExit(Collider other) {

        if (other.gameObject.CompareTag("NoMovement")) {
            
            controlsOn = true;
        }
    }

    public void KillPlayer(GameObject hitGameObject = null) {

        // alive is cleared first, so later calls in the same frame or after death do nothing.
        if (alive && !invincibility_mode && !INVINCIBILITY_MODE_OVERRIDE && !headStartMode) {

            alive = false;

            mainCamera.target = spine1_loResSpine1;

            string hitGameObjectName = String.Empty;

            if (hitGameObject != null) {
                
                hitGameObjectName = hitGameObject.name;
                gameManager.IncrementAchievement("DEATHBY_ACHIEVEMENT_ID_PLACEHOLDER", 1);

                ObstacleScript obstacleScript = hitGameObject.GetComponent<ObstacleScript>();
                if (obstacleScript != null && obstacleScript.moving) {
                    
                    // The obstacle itself is moved to layer 0 before the search, so the loop finds
                    // the first other transform on layer 9 and moves only that one.
                    hitGameObject.layer = 0;
                    Transform[] children = hitGameObject.GetComponentsInChildren<Transform>();
                    
                    foreach (Transform child in children) {
                        if (child.gameObject.layer == 9) {
                            child.gameObject.layer = 0;
                            break;
                        }
                    }
                }
            }

            audioSources[0].pitch = 1.0f;
            audioSources[0].PlayOneShot(deathSounds[Random.Range(0, deathSounds.Length)]);

            alive                   = false;
			
			animator.enabled        = false;

            charController.enabled  = false;

            // Removing the joint and root body and freeing the bones hands the body to physics as
            // a ragdoll.
            Destroy(transform.GetComponent<ConfigurableJoint>());

            Destroy(transform.GetComponent<Rigidbody>());

            foreach (Rigidbody rig in boneRig) {
                rig.isKinematic     = false;
                rig.useGravity      = true;
            }

            // velocity.y always equals gravity.y, so this keeps forward speed but drops vertical
            // speed: velocity (7, -5, 0) gives (7, 0, 0).
            Vector3 ragVelocity = new Vector3(velocity.x, velocity.y - gravity.y, velocity.z);

            // Set velocities
            Rigidbody[] RBs = gameObject.GetComponentsInChildren<Rigidbody>();

            foreach (Rigidbody rb in RBs) {
                Vector3 fixedUpdatePosition = rb.GetComponent<RunnerCollider>().lastPosition;
                // Each child Rigidbody needs a RunnerCollider; its movement since the recorded
                // lastPosition is added to the launch velocity.
                rb.velocity = ragVelocity + rb.position - fixedUpdatePosition;
            }

            // The spawned props take the current skin and launch velocity, and the held ones are
            // destroyed so only the physics copies remain.
            ragdollBrolly = (GameObject)Instantiate(brollyOpened ? BrollyOpenModel : BrollyClosedModel, Brolly.transform.position, Brolly.transform.rotation);
            ChangeLayersRecursively(ragdollBrolly.transform, 14);
            ragdollBrolly.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.SetTexture("_MainTex", currentSkinTexture);
            ragdollBrolly.rigidbody.velocity = ragVelocity;
            Destroy(Brolly.gameObject);

            ragdollBriefcase = (GameObject)Instantiate(BriefcaseModel, Briefcase.transform.position, Briefcase.transform.rotation);
            ChangeLayersRecursively(ragdollBriefcase.transform, 14);
            ragdollBriefcase.GetComponent<UmbrellaBriefcaseSkinScript>().skinnedMeshRenderer.material.SetTexture("_MainTex", currentSkinTexture);
            ragdollBriefcase.rigidbody.velocity = ragVelocity;
            Destroy(Briefcase.gameObject);

            // The round ends only after the ragdoll and props are set up.
            gameManager.EndRound();
        }
    }

    /// <summary>
    /// Depth-first, checking each node before its children, so the first match in that order wins,
    /// and null means no name in the tree matched.
    /// </summary>
    public static Transform FindTransform(Transform parent, String name) {

        if(parent.name.Equals(name)) {
            return parent;
        }

        foreach(Transform t in parent) {

            Transform transform = FindTransform(t, name);
            if(transform != null) {
                return transform;
            }
        }

        return null;
    }

    /// <summary>
    /// Allowed only outside the tutorial or in its slide stage, and only when grounded and not
    /// already sliding.
    /// </summary>
    private void Slide() {

        if (gameManager.tutorialStage == GameManager.TutorialStage.off || gameManager.tutorialStage == GameManager.TutorialStage.slide) {

            if (!isSliding) {

                if (charController.isGrounded || forceGrounded) {

                    isSliding = true;
                    doSlide   = true;

                    audioSources[0].PlayOneShot(slideSounds[Random.Range(0, slideSounds.Length)]);

                    animator.SetBool("slide", true);
                }
            }
        }
    }

    /// <summary>
    /// Only the sliding state and its animation are cleared; doSlide and slideTimer are left for
    /// Update.
    /// </summary>
    private void UnSlide() {

        isSliding = false;

        animator.SetBool("slide", false);
    }

    /// <summary>
    /// The jump stage allows jumping but not gliding; an airborne press starts a glide right away
    /// without waiting for the fall to pass -6.
    /// </summary>
    private void JumpAndGlide() {

        if (gameManager.tutorialStage == GameManager.TutorialStage.off || gameManager.tutorialStage == GameManager.TutorialStage.jump || gameManager.tutorialStage == GameManager.TutorialStage.glide) {

            UnSlide();

            if (!isJumping && (charController.isGrounded || forceGrounded)) {

                isJumping = true;
                doJump = true;

                audioSources[0].PlayOneShot(jumpSounds[Random.Range(0, jumpSounds.Length)]);

            } else if (!charController.isGrounded && !forceGrounded) {

                if (gameManager.tutorialStage == GameManager.TutorialStage.off || gameManager.tutorialStage == GameManager.TutorialStage.glide) {

                    isGliding = true;
                }
            }
        }
    }

    private void UnGlide() {
        isGliding = false;
    }

    ///<summary>
    /// Left foot balance becomes left foot sound weight and Right foot balance becomes right foot sound weight.
    ///</summary>
    private void Footstep(float stepFloat)
    {
        // The sign of stepFloat picks the foot and its size sets the volume, so -0.5 plays a left
        // step at 0.5 * 0.7 = 0.35; the step is skipped while either foot source has zero volume.
        if (audioSources[1].volume > 0 && audioSources[2].volume > 0) {

            float volumeCalculated = Mathf.Abs(stepFloat);

            AudioClip[] clips;

            if (stepFloat > 0) {
                
                clips = rightFootSounds;

                if (invincibility_mode) {

                    clips = rightFootInvincibleSounds;
                    foreach (ParticleSystem particles in InvincibleParticleSystemsRight) {
                        particles.Emit(2);
                    }
                }

                audioSources[1].pitch = Random.Range(0.9f, 1.0f);

                audioSources[1].volume = volumeCalculated * footstepMasterVolume;
                audioSources[1].PlayOneShot(clips[Random.Range(0, clips.Length)]);
                
            } else {

                clips = leftFootSounds;

                if (invincibility_mode) {

                    clips = leftFootInvincibleSounds;

                    foreach (ParticleSystem particles in InvincibleParticleSystemsLeft) {
                        particles.Emit(2);
                    }
                }

                audioSources[2].pitch = Random.Range(0.9f, 1.0f);

                audioSources[2].volume = volumeCalculated * footstepMasterVolume;
                audioSources[2].PlayOneShot(clips[Random.Range(0, clips.Length)]);
            }
        }
    }

    /// <summary>
    /// Only 1 opens; any other value closes.
    /// </summary>
    private void BrolleyOpenClose(int openClose) {

        brollyOpened = openClose == 1;
        BrollyClosedColliders.SetActive(!brollyOpened);
        BrollyOpenColliders.SetActive(brollyOpened);
    }

    private void ClearThroat() {

        audioSources[0].pitch = 1.0f;
        audioSources[0].PlayOneShot(clearThroatSounds[Random.Range(0, clearThroatSounds.Length)]);
    }

    private void BrollyOpen() {

        audioSources[3].pitch = Random.Range(0.9f, 1.0f);
        audioSources[3].PlayOneShot(brollySounds[Random.Range(0, brollySounds.Length)]);
    }

    /// <summary>
    /// The flag stays set on both animators until NewspaperPageTurned clears it.
    /// </summary>
    private void NewspaperPageTurn() {

        animator.SetBool("turnPage", true);
        Newspaper.GetComponent<Animator>().SetBool("turnPage", true);
    }

    public void NewspaperPageTurned() {

        animator.SetBool("turnPage", false);
        Newspaper.GetComponent<Animator>().SetBool("turnPage", false);

        // The next idle page turn comes 6 to 10 seconds after this one ends.
        nextNewspaperPageTurn = UnityEngine.Random.Range(6f, 10f);
    }
}
