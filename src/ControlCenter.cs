/*
 * Drives one match of an endless-runner level: the player object moves forward on its own each
 * physics step, steers left or right from device tilt or from the `direction` field, and collects
 * power-ups that run as timed coroutines. Start prepares the player, the ball and the stage, then
 * either waits paused on the start menu or, when a level follows another in the same session,
 * starts at once. Reaching the goal kicks the ball, saves the next level number and reloads the
 * scene. Hitting an obstacle ends the run, and the revive flow goes SetupRevive and then DoRevive.
 * Progress and settings pass between scenes through ObscuredPrefs keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Firebase;

#pragma warning disable 0618

public class ControlCenter : MonoBehaviour {

    // System
    public Animator startAnimator, playerAnimator, ballAnimator;
    /// <summary>
    /// Tuning values set in the Inspector. acceleration is the forward step per physics tick;
    /// BoostMultiplier scales it while a boost runs; SteeringMultiplier scales the sideways step.
    /// </summary>
    public ObscuredFloat tiltStrength, steerAngle, acceleration, BoostMultiplier, SteeringMultiplier;
    /// <summary>
    /// lerpFunction is the smoothed sideways input, kept between -1 and 1. boostMultiplier is 1
    /// except during BoostDistance. steerAngleVariable is copied from steerAngle in Start.
    /// </summary>
    private ObscuredFloat speed = 0f, sidewaySpeed = 0f, endvolume, lerpFunction = 0f, boostMultiplier, tiltMultiplier, steerAngleVariable, lastPosition;
    /// <summary>
    /// Distance covered in this run, loaded from the DISTANCETRAVELLED key so it carries on across
    /// level reloads.
    /// </summary>
    private float distanceTravelled;
    public ObscuredBool vibrate = false;
    /// <summary>
    /// readytoload stops movement once the goal kick happens. loadNextLevel makes the Finish
    /// trigger act only once per scene. dead blocks movement, collisions and power-up countdowns.
    /// </summary>
    private ObscuredBool outOfBounds = false, tiltControl = true, readytoload = true, dead = false, loadNextLevel = true;
    /// <summary>
    /// Length of the level along z. It sets the scale of the distance bar, and EndLevel is
    /// triggered 1000 units before it.
    /// </summary>
    public ObscuredInt levelLimit;
    public ObscuredVector3 SetCameraPosition;
    public MoveDirection direction = MoveDirection.None;
    private ObscuredVector3 steerEulerAngle = Vector3.zero, mousePos = Vector3.zero, distanceIndicatorPosition = Vector3.zero;

    /// Coroutines
    private Coroutine levelLoader, jumpRoutine, boostRoutine, bonusRoutine, magnetRoutine, cameraLerpRoutine;

    // Interactives
    public GameObject CarModel, Magnet, Bonus, ResumePanel, PauseUI, BoostEffect, FootballPrefab, ControlButtons, NewSessionPowerups, LevelTransition, GoalUI, Shield, PurchasablePowerupsUI;
    private GameObject FootballObject;
    [SerializeField]
    private List<GameObject> HairRenderers;
    public Button PauseButton;
    public HorizontalTracker FootballShadow;
    public SphereCollider ImpalerCollider;
    public Transform PlayerFX, BallHolder, PlayerCurrentDistanceIndicator;
    public RectTransform DistanceIndicator;
    public Text DebugText;
    public Rigidbody AttachedRigidbody;
    public SkinnedMeshRenderer PlayerMeshRenderer, OutfitRenderer, SockRenderer, ShoeRenderer;

    [System.Serializable]
    public class PowerUpUIElement {
        public PowerUpUI powerUpUI;
        public Variables.PowerUpType powerUpType;
    }
    public List<PowerUpUIElement> PowerUpUIList;
    /// <summary>
    /// Built in Start from PowerUpUIList. The timed power-up coroutines index it by BOOST, BONUS
    /// and MAGNETIZE, so the list must hold each of these types.
    /// </summary>
    private Dictionary<Variables.PowerUpType, PowerUpUI> PowerUpUIReferences = new Dictionary<Variables.PowerUpType, PowerUpUI>();
    [System.Serializable]
    public class EquipmentSlot {
        public Variables.EquipmentType type;
        public int materialIndex;
    }
    public List<EquipmentSlot> EquipmentSlots;

    // Managers
    public ScoreManager scoreManager;
    public LevelManager levelManager;
    public PowerUpManager powerUpManager;
    public ObstacleManager obstacleManager;
    public SettingsManager settingsManager;
    public ReviveManager reviveManager;

    // Getters
    public ObscuredBool isDead() { return dead; }
    /// <summary>
    /// Freezes time before Start runs, so nothing moves until StartGame or an unpause.
    /// </summary>
    private void Awake() {
        Time.timeScale = 0f;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Moves the camera a fraction `magnitude` of the remaining gap every 0.1 s, stops within 0.1
    /// units of endPos, and clears its handle. WaitForSeconds uses scaled time, so the camera holds
    /// still while the game is paused.
    /// </summary>
    private IEnumerator LerpCamera(Vector3 endPos, float magnitude) {
        while (Vector3.Distance(Camera.main.transform.localPosition, endPos) > 0.1f) {
            Camera.main.transform.localPosition = Vector3.Lerp(Camera.main.transform.localPosition, endPos, magnitude);
            yield return new WaitForSeconds(0.1f);
        }
        cameraLerpRoutine = null;
    }

    /// <summary>
    /// Setup order matters: SetupFootball assigns ballAnimator before anything uses it, and the
    /// power-up UI lookup is filled before any power-up coroutine can start.
    /// </summary>
    void Start () {
        direction = MoveDirection.None;
        SetPause(true);
        SetupPlayer();
        SetupFootball();
        steerAngleVariable = steerAngle;
        levelManager.SetupInitialStage();
        boostMultiplier = 1f;
        distanceTravelled = ObscuredPrefs.GetFloat("DISTANCETRAVELLED", 0);
        lastPosition = transform.position.z;
        // References Fill per current powerups
        foreach (PowerUpUIElement u in PowerUpUIList) {
            PowerUpUIReferences[u.powerUpType] = u.powerUpUI;
        }
        ballAnimator.GetComponent<Rigidbody>().detectCollisions = false;
        scoreManager.UpdateScoreUI();
		// A false NEWSESSION means the scene was reloaded for the next level in the same session.
		// The menu is skipped, its images stop catching clicks, and play starts right away.
		if (ObscuredPrefs.GetBool("NEWSESSION", true) == false) {
			startAnimator.SetTrigger("continue");
			DistanceIndicator.GetComponent<Animator>().SetTrigger("scale");
			LevelTransition.SetActive(true);
			foreach (Image i in startAnimator.transform.GetComponentsInChildren<Image>()) {
				i.raycastTarget = false;
			}
			NewSessionPowerups.SetActive(false);
            PurchasablePowerupsUI.SetActive(false);
            StartGame();
		} else {
			// First load of a session: the flag is cleared so that later level reloads take the
			// branch above. Only DoRestart sets it back to true.
			ObscuredPrefs.SetBool("NEWSESSION", false);
            DataVault.instance.ClearLogs();
            ObscuredPrefs.Save();
        }
        SFXManager.instance.LoadBGM();
    }

    /// <summary>
    /// Dresses the player in the textures held in DataVault's AppliedTexture. A hair object stays
    /// active only when its own texture equals the applied hairband texture.
    /// </summary>
    private void SetupPlayer() {
        print("Applying hair!");
        foreach(GameObject hairObject in HairRenderers) {
            hairObject.SetActive(hairObject.GetComponent<SkinnedMeshRenderer>().material.mainTexture.Equals(DataVault.instance.AppliedTexture[Variables.EquipmentType.HAIRBAND]));
        }

        print("Done! Applying outfit!");
        OutfitRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.UNIFORM];

        print("Applying shoes!");
        ShoeRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SHOES];

        print("Applying socks!");
        SockRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SOCKS];
    }
    /// <summary>
    /// The shield makes the rigidbody kinematic and turns on ImpalerCollider. OnCollisionEnter
    /// ignores every hit while that collider is enabled, so the player cannot die.
    /// </summary>
    public void ToggleShield(bool toggle) {
        AttachedRigidbody.isKinematic = toggle;
        Shield.SetActive(toggle);
        ImpalerCollider.enabled = toggle;
    }
	/// <summary>
	/// Makes a new ball under BallHolder with collisions off, and points ballAnimator at the new
	/// instance, so later calls reach the current ball. SetupRevive calls this again after it
	/// destroys the old ball.
	/// </summary>
	private void SetupFootball () {
        FootballShadow.AssignTarget(transform);
		FootballObject = Instantiate(FootballPrefab, Vector3.zero, Quaternion.identity);
        FootballObject.transform.SetParent(BallHolder);
        FootballObject.transform.localPosition = Vector3.zero;
        FootballObject.transform.localRotation = Quaternion.identity;
        FootballObject.GetComponent<Rigidbody>().detectCollisions = false;
        ballAnimator = FootballObject.GetComponent<Animator>();
        FootballShadow.AssignTarget(FootballObject.transform);
	}

    /// <summary>
    /// Unpauses and then applies bought extras: a head start runs a 3-second boost, and safety gear
    /// keeps the shield on.
    /// </summary>
    public void StartGame() {
         SFXManager.instance.PlaySound(Variables.SoundEffects.GAMESTARTWHISTLE, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
         SetPause(false);
         if (FindObjectOfType<IAPPowerUpUIManager>().GetHeadStart()) {
             SFXManager.instance.PlaySound(Variables.SoundEffects.ENERGYDRINK, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
             if (boostRoutine != null) StopCoroutine(boostRoutine);
             boostRoutine = StartCoroutine(BoostDistance(3f));
         }
        if (FindObjectOfType<IAPPowerUpUIManager>().GetSafetyGear()) {
            ToggleShield(true);
        }
    }

    void Update () {
        
    }

    /// <summary>
    /// Movement runs only before the goal kick and while alive. Each step adds the forward change
    /// in z to the distance and to the score, moves forward, flattens y to 0 and then steers.
    /// </summary>
    void FixedUpdate() {
        if (readytoload && !dead) {
            distanceTravelled += (transform.position.z - lastPosition);
            // Maps distance onto the bar, from -half to +half of its height. For example,
            // levelLimit 10000, distance 2500 and height 400 give 0.25 × 400 − 200 = −100.
            distanceIndicatorPosition.y = (distanceTravelled / (int)levelLimit) * DistanceIndicator.sizeDelta.y - 0.5f * DistanceIndicator.sizeDelta.y;
            PlayerCurrentDistanceIndicator.localPosition = distanceIndicatorPosition;
            if (Time.timeScale > 0f) {
                scoreManager.TrickleScore(transform.position.z - lastPosition);
            }
            lastPosition = transform.position.z;
            // Once the model is within 1000 units of levelLimit, EndLevel is called on every
            // physics step.
            if (CarModel.transform.position.z > ((int)levelLimit - 1000)) {
                obstacleManager.EndLevel((int)levelLimit);
            }
            if (Time.timeScale > 0f) {
                // Forward step in local space. A boost multiplies only the acceleration term.
                speed = Time.deltaTime + acceleration * boostMultiplier;
                transform.Translate(0f, 0f, speed);
                transform.position -= transform.position.y * Vector3.up;
                mousePos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                if (tiltControl) {
                    SteerMotion();
                }
                SidewaysMotion();
            }
        }
    }
    /// <summary>
    /// A jump starts only from the "run" state. Anywhere else the trigger is reset, so a tap made
    /// mid-air or mid-kick does not fire later.
    /// </summary>
    public void JumpMotion() {
        if (playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("run")) {
            playerAnimator.SetTrigger("jump");
            SFXManager.instance.PlaySound(Variables.SoundEffects.JUMP, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
            if (vibrate) {
                Handheld.Vibrate();
            }
        }
        else {
            playerAnimator.ResetTrigger("jump");
        }
    }

    /// <summary>
    /// Turns the device tilt on x into a direction, with a dead zone of ±0.1. For example, 0.05
    /// gives None and −0.3 gives Left.
    /// </summary>
    private void SteerMotion() {
        sidewaySpeed = Mathf.Clamp(Input.acceleration.x, -1f, 1f);
        if(sidewaySpeed < -0.1f || sidewaySpeed > 0.1f) {
            if (sidewaySpeed < 0f) {
                direction = MoveDirection.Left;
            } else {
                direction = MoveDirection.Right;
            }
        } else {
            direction = MoveDirection.None;
        }
    }

    /// <summary>
    /// Eases lerpFunction 5% of the way toward −1, 0 or 1 each step. From 0 toward 1 it goes 0.05,
    /// then 0.0975. A change of side first snaps it to 0, so the turn responds at once.
    /// </summary>
    public void SidewaysMotion() {
        if (direction == MoveDirection.Right) {
            if (lerpFunction < 0f) lerpFunction = 0f;
            lerpFunction = Mathf.Lerp(lerpFunction, 1f, 0.05f);
        } else if (direction == MoveDirection.Left) {
            if (lerpFunction > 0f) lerpFunction = 0f;
            lerpFunction = Mathf.Lerp(lerpFunction, -1f, 0.05f);
        } else {
            lerpFunction = Mathf.Lerp(lerpFunction, 0f, 0.05f);
        }

        // Beyond ±23 on x, any motion further outward is cancelled while motion back inward is
        // still allowed.
        if (transform.position.x > 23f && lerpFunction > 0f) {
            lerpFunction = 0f;
        } else if (transform.position.x < -23f && lerpFunction < 0f) {
            lerpFunction = 0f;
        }

        transform.Translate(lerpFunction * SteeringMultiplier, 0f, 0f);
        // The model turns toward ±steerAngleVariable, or back to 0, at 10% of the angle gap per
        // step. Only the visual model rotates, not the moving object.
        if (direction == MoveDirection.Right || direction == MoveDirection.Left) {
            if (direction == MoveDirection.Left) {
                steerEulerAngle.y = Mathf.LerpAngle(steerEulerAngle.y, (-steerAngleVariable), 0.1f);
            } else {
                steerEulerAngle.y = Mathf.LerpAngle(steerEulerAngle.y, steerAngleVariable, 0.1f);
            }
        } else {
            steerEulerAngle.y = Mathf.LerpAngle(steerEulerAngle.y, 0f, 0.1f);
        }
        CarModel.transform.eulerAngles = steerEulerAngle;
        
    }
    
    /// <summary>
    /// Picking up a power-up that is already running stops its coroutine and starts a new one, so
    /// the duration restarts and does not add up. The stopped coroutine skips its cleanup, and the
    /// new one sets the same state again.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        switch (other.tag) {
            case "BoostDistance":
                SFXManager.instance.PlaySound(Variables.SoundEffects.ENERGYDRINK, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
                if (boostRoutine != null) StopCoroutine(boostRoutine);
                other.GetComponent<PowerUp>().PowerUpDisable();
                boostRoutine = StartCoroutine(BoostDistance(powerUpManager.GetPowerUpDuration(Variables.PowerUpType.BOOST)));
                break;
            case "ScoreBonus":
                SFXManager.instance.PlaySound(Variables.SoundEffects.STARCOLLECTPICKUP, false, SFXManager.FadeMode.NOFADE, 0.25f, 0.25f);
                if (bonusRoutine != null) StopCoroutine(bonusRoutine);
                other.GetComponent<PowerUp>().PowerUpDisable();
                bonusRoutine = StartCoroutine(ScoreBonusTime(powerUpManager.GetPowerUpDuration(Variables.PowerUpType.BONUS)));
                break;
            case "MagnetPower":
                SFXManager.instance.PlaySound(Variables.SoundEffects.MAGNET, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
                if (magnetRoutine != null) StopCoroutine(magnetRoutine);
                other.GetComponent<PowerUp>().PowerUpDisable();
                magnetRoutine = StartCoroutine(Magnetize(powerUpManager.GetPowerUpDuration(Variables.PowerUpType.MAGNETIZE)));
                break;
            case "Finish":
                // The guard makes the goal sequence start once, and never after death.
                if (loadNextLevel && !dead) {
                    loadNextLevel = false;
                    StartCoroutine(LoadNextLevelRoutine());
                }
                break;
        }
    }
    /// <summary>
    /// Goal sequence. The ball is reparented to the player with collisions on and handed to the
    /// Goal, the player is parented to the goal, the kick plays, and after 0.5 s scaled time
    /// forward movement stops through readytoload.
    /// </summary>
    private IEnumerator LoadNextLevelRoutine() {
        AttachedRigidbody.isKinematic = true;
        Goal goal = FindObjectOfType<Goal>();
        FootballObject.transform.SetParent(transform);
        FootballObject.GetComponent<Rigidbody>().detectCollisions = true;
        goal.Football = FootballObject.transform;
        goal.GoalUI = GoalUI;
        transform.SetParent(goal.transform);
        playerAnimator.SetTrigger("kick");
        yield return new WaitForSeconds(0.5f);
        SFXManager.instance.PlaySound(Variables.SoundEffects.KICK_BALL, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        readytoload = false;
        goal.GetComponent<Animator>().SetTrigger("scoring");
        ballAnimator.enabled = false;
        levelManager.SetupNextStage();
        ControlButtons.SetActive(false);
        // The level number is raised and saved before the reload, so the reloaded scene reads the
        // new value.
        ObscuredPrefs.SetInt("LEVEL", ObscuredPrefs.GetInt("LEVEL", 1) + 1);
        ObscuredPrefs.Save();
        scoreManager.NextLevel();
        // This wait uses real time, so it also ends while timeScale is 0.
        float timeout = Time.realtimeSinceStartup + 0.5f;
        while (Time.realtimeSinceStartup < timeout) {
            yield return null;
        }

            // Below or at the final level, the same scene loads in the background and is activated
            // only when the goal UI animator reaches its "Done" state. Past the final level, the
            // run ends with the revive prompt and game over.
            if (ObscuredPrefs.GetInt("LEVEL", 1) <= Variables.InGameConstants.FinalLevel) {
                AsyncOperation asyncOp = SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name);
                asyncOp.allowSceneActivation = false;
                Animator animator = goal.GoalUI.GetComponent<Animator>();
                while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Done")) {
                    yield return null;
                }
                asyncOp.allowSceneActivation = true;
            } else {
                Animator animator = goal.GoalUI.GetComponent<Animator>();
                while (!animator.GetCurrentAnimatorStateInfo(0).IsName("Done")) {
                    yield return null;
                }
                reviveManager.ShowRevivePrompt();
                reviveManager.GameOver();
            }
    }
	
	/// <summary>
	/// Speed boost. The player is made kinematic and immune through ImpalerCollider, and the
	/// forward step is multiplied.
	/// </summary>
	public IEnumerator BoostDistance (float duration) {
        AttachedRigidbody.isKinematic = true;
        ImpalerCollider.enabled = true;
        BoostEffect.SetActive(true);
        boostMultiplier = BoostMultiplier;
        playerAnimator.speed = 2f;
        ballAnimator.speed = 2f;
        // Counts down 0.1 s per tick, paused while dead, so a revived player keeps the time left.
        // A duration of 3 gives 30 ticks. The wait uses scaled time, so pause time is not counted.
        while (duration > 0f) {
            if (!dead) {
                duration -= 0.1f;
            }
            // The run animation plays at double speed, but jump and kick stay at normal speed.
            if (playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("jump") || playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("kick")) {
                playerAnimator.speed = 1f;
            }
            else {
                playerAnimator.speed = 2f;
            }
            yield return new WaitForSeconds(0.1f);
            PowerUpUIReferences[Variables.PowerUpType.BOOST].Activate(duration);
        }
        PowerUpUIReferences[Variables.PowerUpType.BOOST].Deactivate();
        BoostEffect.SetActive(false);
        boostMultiplier = 1f;
        playerAnimator.speed = 1f;
        ballAnimator.speed = 1f;
        // Immunity is turned off only when no safety gear was bought, so a bought shield outlasts
        // the boost.
        if (FindObjectOfType<IAPPowerUpUIManager>().GetSafetyGear()) {
            ToggleShield(true);
        } else {
            ToggleShield(false);
        }
        boostRoutine = null;
    }
	/// <summary>
	/// Score bonus: the score manager and the obstacle manager are both switched on for the
	/// duration, with the same dead-aware 0.1 s countdown as the boost.
	/// </summary>
	public IEnumerator ScoreBonusTime (float duration) {
        Bonus.SetActive(true);
        scoreManager.ToggleScoreBonus(true);
        obstacleManager.ToggleBonusEffect(true);
        while (duration > 0f) {
            if (!dead) {
                duration -= 0.1f;
            }
            yield return new WaitForSeconds(0.1f);
            PowerUpUIReferences[Variables.PowerUpType.BONUS].Activate(duration);
        }
        PowerUpUIReferences[Variables.PowerUpType.BONUS].Deactivate();
        Bonus.SetActive(false);
        scoreManager.ToggleScoreBonus(false);
        obstacleManager.ToggleBonusEffect(false);
        bonusRoutine = null;
    }
	/// <summary>
	/// Shows the magnet object for the duration, using the same countdown.
	/// </summary>
	public IEnumerator Magnetize (float duration) {
        Magnet.SetActive (true);
		while (duration > 0f) {
            if (!dead) {
                duration -= 0.1f;
            }
            yield return new WaitForSeconds (0.1f);
            PowerUpUIReferences[Variables.PowerUpType.MAGNETIZE].Activate(duration);
		}
        PowerUpUIReferences[Variables.PowerUpType.MAGNETIZE].Deactivate();
        Magnet.SetActive (false);
        magnetRoutine = null;
    }

    /// <summary>
    /// Pause menu entry. The pause button is disabled while paused so the menu cannot be opened
    /// twice.
    /// </summary>
    public void TogglePauseGame(bool toggle) {
        scoreManager.UpdateScoreUI();
        PauseButton.interactable = !toggle;
        SetPause(toggle);
        PauseUI.SetActive(toggle);
        if (toggle) {
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        }
        else {
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        }
    }
    private void SetPause(bool pause) {
        if (pause){
            Time.timeScale = 0f;
        }
        else{
            Time.timeScale = 1f;
        }
    }
    /// <summary>
    /// Hits count only while alive and not immune. A static obstacle sets deathmode 0 and an enemy
    /// sets 1, which picks the death animation. A cone only costs score.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        if (!dead && !ImpalerCollider.enabled) {
            if (collision.collider.tag == "ObstacleStatic") {
                SFXManager.instance.PlaySound(Variables.SoundEffects.FALLDOWN_STONE, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
                GameOver(0f);
            }
            else if (collision.collider.tag == "ObstacleEnemy") {
                SFXManager.instance.PlaySound(Variables.SoundEffects.FALLDOWN_ENEMY, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
                GameOver(1f);
            } else if (collision.collider.tag == "Cone") {
                scoreManager.DecrementScore();
            }
        }
    }
    /// <summary>
    /// The animator switches to unscaled time so the death animation keeps playing if time is later
    /// frozen. Setting dead stops movement and the power-up countdowns.
    /// </summary>
    private void GameOver(float deathmode) {
        PauseButton.interactable = false;
        if (vibrate) {
            Handheld.Vibrate();
        }
        AttachedRigidbody.isKinematic = true;
        playerAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
        playerAnimator.SetFloat("deathmode", deathmode);
        playerAnimator.SetBool("dead", true);
        ballAnimator.gameObject.SetActive(false);
        scoreManager.UpdateScoreUI();
        dead = true;
        StartCoroutine(GameOverRoutine(deathmode));
    }

    /// <summary>
    /// Waits 1.5 s of real time before the revive prompt, so the death animation can play first.
    /// </summary>
    private IEnumerator GameOverRoutine(float deathmode) {
        float timeout = Time.realtimeSinceStartup + 1.5f;
        while (Time.realtimeSinceStartup < timeout) {
            yield return null;
        }
        reviveManager.ShowRevivePrompt();
    }
    /// <summary>
    /// Prepares a revive while paused. The revive count goes up, enemies and stones reset, the ball
    /// is rebuilt and the animators return to "run". The player is then put at (0, 0, z − 200); for
    /// example, z 1500 becomes (0, 0, 1300). Play resumes only through DoRevive.
    /// </summary>
    public void SetupRevive() {
        ObscuredPrefs.SetInt("REVIVECOUNT", ObscuredPrefs.GetInt("REVIVECOUNT", 0) + 1);
        ObscuredPrefs.Save();
        PauseButton.interactable = true;
        SetPause(true);
        foreach (EnemyAI enemy in FindObjectsOfType<EnemyAI>()) {
            enemy.Reset();
        }
        foreach (Stone obstacle in FindObjectsOfType<Stone>()) {
            obstacle.Reset();
        }
        Destroy(FootballObject);
        SetupFootball();
        AttachedRigidbody.isKinematic = false;
        playerAnimator.updateMode = AnimatorUpdateMode.Normal;
        playerAnimator.SetBool("dead", false);
        ballAnimator.SetBool("dead", false);
        ballAnimator.transform.SetParent(BallHolder);
        ballAnimator.transform.localPosition = Vector3.zero;
        playerAnimator.transform.localPosition = Vector3.zero;
        playerAnimator.CrossFade("run", 0f);
        // Scores the distance still pending before the position jumps back.
        scoreManager.TrickleScore(transform.position.z - lastPosition);
        transform.position = Vector3.forward * transform.position.z + Vector3.back * 200f;
        reviveManager.DeactivatePanels();
        ResumePanel.SetActive(true);
        lerpFunction = 0f;
        CarModel.transform.eulerAngles = Vector3.zero;
        steerEulerAngle = Vector3.zero;
        sidewaySpeed = 0f;
        // Clears held input so a tilt or press from before death does not steer at once.
        Input.ResetInputAxes();
    }
    /// <summary>
    /// Ends the revive: unpauses, hides the resume panel, and clears dead last so collisions and
    /// countdowns come back.
    /// </summary>
    public void DoRevive() {
        ballAnimator.transform.localPosition = Vector3.zero;
        SetPause(false);
        ResumePanel.SetActive(false);
        dead = false;
    }
    public void LoadScene(string targetscene) {
        StartCoroutine(LoadSceneRoutine(targetscene));
    }

    /// <summary>
    /// Leaves for another scene. Loading UI is shown, audio stops, and the shown score is saved as
    /// HIGHSCORE when it is higher. Activation then waits at least 2 s of real time.
    /// </summary>
    private IEnumerator LoadSceneRoutine(string targetscene) {
        ObscuredPrefs.SetBool("RETURNINGPLAYER", true);
        ObscuredPrefs.Save();
        DataVault.instance.SharedUIElement.ToggleLoading(true);
        PauseUI.SetActive(false);
        reviveManager.DeactivatePanels();
        SFXManager.instance.SetLoop(false);
        SFXManager.instance.UnloadBGM();
        if (float.Parse(scoreManager.currentScore.text) > float.Parse(ObscuredPrefs.GetString("HIGHSCORE", "0"))) {
            ObscuredPrefs.SetString("HIGHSCORE", scoreManager.currentScore.text);
        }
        ObscuredPrefs.Save();
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(targetscene);
        asyncOp.allowSceneActivation = false;
        float endTime = Time.realtimeSinceStartup + 2f;
        while (Time.realtimeSinceStartup < endTime) {
            yield return new WaitForEndOfFrame();
        }
        asyncOp.allowSceneActivation = true;
    }
    
    /// <summary>
    /// Reads the vibration setting and passes it on to the Impaler.
    /// </summary>
    public void ToggleVibrate() {
        vibrate = ObscuredPrefs.GetBool("VIBRATION", true);
        ImpalerCollider.GetComponent<Impaler>().vibrate = vibrate;
    }
    /// <summary>
    /// Reads the tilt setting. When it is off, SteerMotion is skipped and the direction field is
    /// left as it is. The same setting goes to every HorizontalMovementButtonOverrider.
    /// </summary>
    public void ToggleTilt() {
        tiltControl = ObscuredPrefs.GetBool("TILT", true);
        foreach (HorizontalMovementButtonOverrider overrider in FindObjectsOfType<HorizontalMovementButtonOverrider>()) {
            overrider.tiltControl = tiltControl;
        }
    }
    /// <summary>
    /// Starts a new run from level 1. Progress keys are deleted, the round id goes up, NEWSESSION
    /// makes the next Start show the menu again, and every bought-extra flag is cleared before
    /// "Game" reloads.
    /// </summary>
    public void DoRestart() {
        ObscuredPrefs.DeleteKey("LEVEL");
        ObscuredPrefs.SetInt("ROUNDID", ObscuredPrefs.GetInt("ROUNDID", 0) + 1);
        ObscuredPrefs.DeleteKey("REVIVECOUNT");
        ObscuredPrefs.DeleteKey("STAGE");
        ObscuredPrefs.DeleteKey("CURRENTSCORE");
        ObscuredPrefs.DeleteKey("DISTANCETRAVELLED");
        ObscuredPrefs.SetBool("NEWSESSION", true);
        ObscuredPrefs.SetBool("RETURNINGPLAYER", true);
        ObscuredPrefs.SetBool("USEHEADSTART", false);
        ObscuredPrefs.SetBool("USESAFETYGEAR", false);
        ObscuredPrefs.SetBool("USEMAGNETBOOST", false);
        ObscuredPrefs.SetBool("USEENERGYBOOST", false);
        ObscuredPrefs.Save();
        SceneManager.LoadSceneAsync("Game");
    }
}
