/*
 * Controls one player avatar, either a human steered by bracketed string commands or a bot steered
 * by random rolls. Commands arrive through DoAction. Outgoing messages are either queued for
 * polling with nextCommandToClient or sent at once through GameLogic. Each fixed step, FixedUpdate
 * calls UpdatePlayerByStatus for state-based movement and clamping, expires the message, advances
 * the sprite animation and pushes runners forward. OnTriggerEnter switches states, scoring and the
 * "runner"/"god" rule by substrings of the touched object's name. A human who sends nothing for 30
 * seconds is deactivated, and the next command reactivates it unless "[destroy]" was received.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Finds scene objects by name: Start fails with a null reference if GameLogic, PlayerGodLeft or
/// PlayerGodRight is missing, and PlayerSpawnPoint and Scene are looked up later.
/// </summary>
public class Runner : MonoBehaviour
{
	// vars
	public float gameLogicSpeed = 0.5f;
	public bool isBot = false;

	
	// by configuration //
	// floor
	public float gamefieldXMin = -29;
	public float gamefieldXMax = 29;
	public float gamefieldYMin = -29;
	public float gamefieldYMax = 29;
	
	// floor god
	private float gamefieldXMinGod = -29;
	/// <summary>
	/// Overwritten in Start with the x positions of PlayerGodLeft and PlayerGodRight. Applied only
	/// to gods, after the general clamp.
	/// </summary>
	private float gamefieldXMaxGod = 29;
		
	// by configuration //
	
	public float timeStart = 0f;
	/// <summary>
	/// Time of the last command or restart. DoActivity measures inactivity from it.
	/// </summary>
	private float timeLastUpdate = 0f;
	
	/// <summary>
	/// False while the player is deactivated or destroyed. Movement, forward running and commands
	/// are all skipped then.
	/// </summary>
	public bool  activeObject = true;
	/// <summary>
	/// Used as the "{deviceId}" prefix in sendActionToClient. The "_disabled" suffix added by
	/// "[destroy]" blocks reactivation.
	/// </summary>
	public string deviceId = "234234";
	public string deviceNickname = "DRIVE";
	
	/// <summary>
	/// Seconds without a command before a human player is deactivated.
	/// </summary>
	private float timeToBecomeInactive = 30f;
	
	// score
	public int score = 0;	
	
	private GameObject gameLogicObject = null;
	private GameLogic gameLogicObjectScript = null;
	/// <summary>
	/// Read cursor into the client queue. It advances in nextCommandToClient and rewinds in
	/// flushCommandsToClient.
	/// </summary>
	private int arrCommandsIndex = 0;
	
	// visibilities //
	public GameObject displayVisualObject = null;
	private tk2dSprite displayVisualScript;
	
	public GameObject displayNameObject = null;
	public tk2dTextMesh displayNameObjectScript = null;
	
	public GameObject displayNameTopObject = null;
	
	public GameObject infoObject = null;
	private float infoTime = 0f;
	
	public GameObject infoMessage = null;
	private float messageTimer = 0f;
	private tk2dTextMesh infoMessageScript = null;
	
	public GameObject infoPoints = null;
	private tk2dTextMesh infoPointsScript = null;
	
	public GameObject infoShootInfos = null;
	private tk2dSprite infoShootInfosScript = null;
	
	public GameObject displayRunnerObject = null;
	private tk2dSprite displayRunnerObjectScript = null;
	
	public GameObject infoHighscoreObject = null;
	private tk2dTextMesh infoHighscoreObjectScript = null;
	
	public GameObject gameobjectCrash = null;
	private tk2dAnimatedSprite gameobjectCrashScript = null;
	
	/// <summary>
	/// While true, touching a stopping trigger leaves the direction flags unchanged.
	/// </summary>
	private bool standardGamePlay = true;
	
	public GameObject extraPrefabShoot = null;
	
	public int highscorePosition = -1;
	public int highscorePositionTmp = -1;
	public int nearestPosition = -1;
	public int nearestPositionTmp = -1;
	
	public GameObject boxShowBagExtra = null;
	
	// message for the client
	private ArrayList arrCommandsToClient = new ArrayList();
	
	// behaviour //
	public string playerRule = "runner";	// "runner"/"god"
	/// <summary>
	/// SetPlayerStatus turns "intro" into "game" and "oil" into "oilrotating" at once.
	/// UpdatePlayerByStatus turns "littledeath" into "littledeathprocess".
	/// </summary>
	public string playerStatus = "intro";	// "intro"/"game"/"oilrotating"/"death"/"littledeath"
	public string playerStatusSub = string.Empty;
	
	// helper
	private Vector3 displayNamePositionTop = new Vector3();
	/// <summary>
	/// The name label positions captured in Start. The bottom one sits 1.2 units below the label's
	/// scene position and is used for runners; the top one is used for gods.
	/// </summary>
	private Vector3 displayNamePositionBottom = new Vector3();
	
	public string message = string.Empty;
	public float messageTime = 0.4f;
	
	// shoot
	private string shootType = string.Empty;
	
	/// <summary>
	/// Start time of the timed states: "oilrotating" lasts 0.5 s and "littledeathprocess" lasts 1
	/// s.
	/// </summary>
	private float statusTimer;
	
	/// <summary>
	/// ShowBag triggers already opened, so each bag spawns its content only once.
	/// </summary>
	public ArrayList arrTriggerDone = new ArrayList();
	
	public bool flagSoundKick = false;
	public bool flagSoundFall = false;
	
	/// <summary>
	/// Set when inactivity deactivates the object.
	/// </summary>
	public bool wasDeactivated = false;
	
	// movement
	private bool directionLeft = false;
	private bool directionRight = false;
	private bool directionUp = false;
	private bool directionDown = false;
	
	// animation
	private float animationTimer = 0f;
	/// <summary>
	/// One index shared by the walk, falling and top cycles, so a cycle switch continues from the
	/// current index.
	/// </summary>
	private int animationIndex = 0;
	
	/// <summary>
	/// Set the first time a runner reaches Heaven.
	/// </summary>
	public bool becameGod = false;
	
	/// <summary>
	/// Counts every takedown, including those past the scoring cap of 10 in addEvent.
	/// </summary>
	private int otherRunnersTakenDown = 0;
	
	// scale
	Vector3 scaleStart = new Vector3();
	/// <summary>
	/// A god is scaled 2.5 x 1.5 of scaleStart, or 3.5 x 2.0 when another god is closer than 5
	/// units.
	/// </summary>
	float factorGodX = 2.5f;
	float factorGodY = 1.5f;
	float factorGiganticX = 3.5f;
	float factorGiganticY = 2.0f;
	
	/// <summary>
	/// Status at the end of the previous UpdatePlayerByStatus, used to redraw the GUI on change.
	/// SetPlayerStatus declares a local with the same name and does not touch this field.
	/// </summary>
	private string playerStatusOld = string.Empty;
	
	/// <summary>
	/// Channels on a 0 to 255 scale. UpdateGUI divides them by 255.
	/// </summary>
	private int colorRed = 255;
	private int colorGreen = 255;
	private int colorBlue = 255;
	
	public bool flagNewName = true;
	
	
	// FUNCTIONS //

	public void SetNewHighscorePosition(int ihighscorePosition)
	{
		highscorePosition = ihighscorePosition;
		
		UpdateGUI();
	}
	
	/// <summary>
	/// Replaces the queue and rewinds the cursor, so earlier commands can no longer be read.
	/// </summary>
	public void flushCommandsToClient()
	{
		arrCommandsToClient = new ArrayList();
		arrCommandsIndex = 0;
	}
	
	public void addCommandToClient(string str)
	{
		bool flagLocal = false;
		if (flagLocal) {
			print(
				"addCommandToClient( "
				+ str + " )"
				);	
		}
		
		
		arrCommandsToClient.Add(str);

	}

	/// <summary>
	/// Returns queued commands in insertion order, one per call, and an empty string once all are
	/// read; entries stay until a flush. After Start the first call yields "[WelcomeToTheGame]" and
	/// the second yields "".
	/// </summary>
	public string nextCommandToClient()
	{
		int iWholeCount = arrCommandsToClient.Count;
		if (arrCommandsIndex < iWholeCount) {
			string strLocal = (string) arrCommandsToClient[arrCommandsIndex];
			arrCommandsIndex ++;
			return strLocal;
		}
		return string.Empty;
	}
	
	public void addTrigger(GameObject triggerObj)
	{
		// Adds each object at most once.
		if (!checkTrigger(triggerObj)) {
			arrTriggerDone.Add(triggerObj);
		}
	}
	
	public bool checkTrigger(GameObject triggerObj)
	{
		int i;
		// The list holds plain objects, so this compares references.
		for (i=0 ; i<arrTriggerDone.Count ; i++ ) {
			if (arrTriggerDone[i] == triggerObj) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Restores the scale captured in Start, undoing god scaling.
	/// </summary>
	public void ResetPlayer()
	{
		transform.localScale = scaleStart;
	}
	
	// Use this for initialization
	void Start ()
	{
		// UpdateDisplayScripts must run before UpdateGUI, because UpdateGUI uses the cached text
		// mesh and sprite components.
		StartTime();
		
		// color
		colorRed = 20 + Random.Range(0,230);
		// Random.Range with int arguments excludes its maximum, so each channel ends up between 20
		// and 249.
		colorGreen = 20 + Random.Range(0,230);
		colorBlue = 20 + Random.Range(0,230);
		
		gameLogicObject = GameObject.Find("GameLogic");
		gameLogicObjectScript = (GameLogic) gameLogicObject.GetComponent(typeof(GameLogic));
		
		// gamefield god
		gamefieldXMinGod = GameObject.Find("PlayerGodLeft").transform.position.x;
		// These god limits come from scene markers, not configuration.
		gamefieldXMaxGod = GameObject.Find("PlayerGodRight").transform.position.x;
		
		// move player name //
		displayNamePositionTop.x = displayNameTopObject.transform.localPosition.x;
		displayNamePositionTop.y = displayNameTopObject.transform.localPosition.y;
		displayNamePositionTop.z = displayNameTopObject.transform.localPosition.z;
	
		displayNamePositionBottom.x = displayNameObject.transform.localPosition.x;
		// The bottom position lies 1.2 units under the label's scene position.
		displayNamePositionBottom.y = displayNameObject.transform.localPosition.y - 1.2f;
		displayNamePositionBottom.z = displayNameObject.transform.localPosition.z;
		
		// Captured before any god scaling, since godSideBySide and ResetPlayer scale from it.
		scaleStart.x = transform.localScale.x;
		scaleStart.y = transform.localScale.y;
		scaleStart.z = transform.localScale.z;
		
		// move player name //
		
		SetPlayerStatus("intro");
		
		UpdateDisplayScripts();
		
		UpdateGUI();
		
		// Only bots register themselves with GameLogic here.
		if (isBot == true) {
			gameLogicObjectScript.addNewPlayerScript(this);
		}
		
		addCommandToClient("[WelcomeToTheGame]");

		// The text is committed at the first UpdatePlayerByStatus, because playerStatusOld starts
		// empty and so differs from "game".
		ShowMessage("new\nplayer", 2f);
	}

	/// <summary>
	/// Caches the tk2d components of the display objects, all of which must be assigned. It hides
	/// the shoot icon, then restarts the start and activity times through ShowingStartingUp.
	/// </summary>
	public void UpdateDisplayScripts()
	{
		displayNameObjectScript = (tk2dTextMesh) displayNameObject.GetComponent(typeof(tk2dTextMesh));
		displayRunnerObjectScript = (tk2dSprite) displayRunnerObject.GetComponent(typeof(tk2dSprite));
		
		infoHighscoreObjectScript = (tk2dTextMesh) infoHighscoreObject.GetComponent(typeof(tk2dTextMesh));
		
		infoPointsScript = (tk2dTextMesh) infoPoints.GetComponent(typeof(tk2dTextMesh));
		
		infoMessageScript = (tk2dTextMesh) infoMessage.GetComponent(typeof(tk2dTextMesh));
		
		infoShootInfosScript = (tk2dSprite) infoShootInfos.GetComponent(typeof(tk2dSprite));
		infoShootInfos.renderer.enabled = false;
		
		gameobjectCrashScript = (tk2dAnimatedSprite) gameobjectCrash.GetComponent(typeof(tk2dAnimatedSprite));
		
		ShowingStartingUp();
		
	}	
	
	/// <summary>
	/// Truncates to five characters plus a dot: "DRIVER1" becomes "DRIVE.", while "DRIVE" stays as
	/// it is.
	/// </summary>
	public string getNickNameShort()
	{
		string returnValue = deviceNickname;
		
		int maxNickNameLength = 5;
		if (returnValue.Length > maxNickNameLength) {
			returnValue = returnValue.Substring(0, maxNickNameLength);
			returnValue = returnValue + ".";
		}
		
		return returnValue;
		
		
	}
	
	/// <summary>
	/// Redraws the name label, message, colour and label position. For runners it also sets the
	/// scale to 1,1,1; godSideBySide rescales gods every fixed step.
	/// </summary>
	public void UpdateGUI()
	{
		bool flagLocal = false;
		if (flagLocal) {
			print(
				"UpdateGUI()"
				);
		}
		
		string strHighScoreText = string.Empty;
		
		// Same five-character cut as getNickNameShort. Nickname "ALEXANDER" with score 7 shows
		// "ALEXA. 7".
		string strNickName = string.Empty + deviceNickname;
		int maxNicknameLength = 5;
		if (strNickName.Length > maxNicknameLength) {
			strNickName = strNickName.Substring(0, maxNicknameLength);
			strNickName = strNickName + ".";	
		}

		displayNameObjectScript.text = (string.Empty
				+ strNickName
				+ " "
				+ score
				).ToUpper();
		
		displayNameObjectScript.Commit();
		
		// Whenever the message is not empty it is shown again here. UpdateMessage hides it once
		// messageTimer has passed.
		if (message != string.Empty) {
			infoMessageScript.text = string.Empty
				+ message
				+ string.Empty
				;
			infoMessageScript.Commit();
			infoMessage.renderer.enabled = true;
		} else {
			infoMessage.renderer.enabled = false;
		}
		
		if (score > 0) {
			infoPointsScript.text = string.Empty
				+ score
				+ "\n"
				+ strHighScoreText
				;
			
		    infoPointsScript.Commit();
		    infoPoints.renderer.enabled = true;
		} else {
			infoPoints.renderer.enabled = false;
		}
		infoPoints.renderer.enabled = false;
		
		infoHighscoreObjectScript.renderer.enabled = false;
		
		// colors
		if (displayRunnerObjectScript != null) {
			if (flagLocal) {
				print(
				      "UpdateGUI() displayRunnerObjectScript "
					+ colorRed + ","
					+ colorGreen + ","
					+ colorBlue
				);	
			}
			
			// Maps 0 to 255 onto 0 to 1, so 128 becomes about 0.502.
			float colorRedLocal = colorRed/255f;
			float colorGreenLocal = colorGreen/255f;
			float colorBlueLocal = colorBlue/255f;
			displayRunnerObjectScript.color = new Color(colorRedLocal, colorGreenLocal, colorBlueLocal, 1f);
			
		}
		
		if (playerRule.Equals("god")) {
			displayNameObject.transform.localPosition = displayNamePositionTop;
		} else {
			displayNameObject.transform.localPosition = displayNamePositionBottom;
			
			Vector3 returnScale = new Vector3(1.0f,1.0f,1.0f);
			transform.localScale = returnScale;
		}
	}
	
	/// <summary>
	/// Plays the "hit" animation on the crash sprite.
	/// </summary>
	public void ShowCrashAt(Vector3 crashPoint)
	{
		gameobjectCrashScript.Play("hit");
	}
	
	/// <summary>
	/// Also stamps the activity time and runs DoActivity through LatestUpdateTime.
	/// </summary>
	public void StartTime() 
	{
		timeStart = Time.time;
		LatestUpdateTime();
	}
	
	public void ShowingStartingUp()
	{
		StartTime();
		displayNameObjectScript.color = new Color(1f, 1f, 1f, 1f);
	}
	
	/// <summary>
	/// Sets the state and applies the transition rules in order: "intro" becomes "game", "oil"
	/// becomes timed "oilrotating", "death" queues "[death]" and renames the object, and
	/// "littledeath" is refused unless coming from "game".
	/// </summary>
	public void SetPlayerStatus(string iplayerStatus)
	{
		string playerStatusOld = playerStatus;
		playerStatus = iplayerStatus;
		
		
		if (playerStatus.Equals("intro")) {
			playerStatus = "game";
		}
		
		// Starts the 0.5 s timer that UpdatePlayerByStatus checks.
		if ((playerStatusOld != "oil") && (playerStatus.Equals("oil"))) {
			statusTimer = Time.time;
			// change state to oilrotating
			playerStatus = "oilrotating";
		}
		
		if (playerStatus.Equals("death") == true) {
			addCommandToClient("[death]");
			// The new name contains "DeathArea" and "_fall". Other runners touching this falling
			// player die, FixedUpdate picks the falling cycle, and "Hit" triggers are ignored
			// until the name is reset.
			name = "[DeathArea]" + "_" + "fall";
			
			flagSoundFall = true;
			
			displayVisualObject.transform.rotation = Quaternion.identity;

		}
		
		// Setting "littledeath" from "oilrotating", for example, leaves "oilrotating" in place.
		if (playerStatus.Equals("littledeath")) {
			if (!playerStatusOld.Equals("game")) {
				playerStatus = playerStatusOld;
			}
		}
	}
	
	public void SetPlayerStatusSub(string iplayerStatusSub)
	{
		playerStatusSub = iplayerStatusSub;
	}
	
	/// <summary>
	/// Runs once per fixed step. It moves the player according to playerStatus, ends timed states,
	/// and clamps the position.
	/// </summary>
	public void UpdatePlayerByStatus()
	{
		// Catches changes made since the last step, including those from triggers or commands.
		if (playerStatusOld != playerStatus) {
			UpdateGUI();
		}
		
		if (activeObject == true) {
			
			if (playerStatus.Equals("game") == true) {
				
				// Per-step moves: 0.25 for runners, 0.5 for gods, and 0.16 for any bot regardless
				// of rule.
				float moveStep = 0.25f;
				if (playerRule.Equals("god")) {
					moveStep *= 2;
				}
				
				if (isBot) {
					moveStep = 0.16f;	
				}
				
				if (directionLeft == true) {
					transform.Translate(new Vector3(-moveStep, 0f, 0f));
				}
				if (directionRight == true) {
					transform.Translate(new Vector3(moveStep, 0f, 0f));
				}
				
				if (directionUp == true) {
					transform.Translate(new Vector3(0f,moveStep, 0f));
				}
				if (directionDown == true) {
					transform.Translate(new Vector3(0f,-moveStep, 0f));
				}
								
			}
			
			if (playerStatus.Equals("oilrotating") == true) {
				
				// Oil slides sideways at 0.03 and sinks 0.03 per step for 0.5 s, then returns to
				// "game".
				float rotateSpeed = 0.03f;
					
				if (directionLeft == true) {
					transform.Translate(new Vector3(-rotateSpeed, 0f, 0f));
				}
				if (directionRight == true) {
					transform.Translate(new Vector3(rotateSpeed, 0f, 0f));
				}
				
				gameObject.transform.Translate(new Vector3(0f, -0.03f, 0f));
				
				if (Time.time - statusTimer > 0.5f ) {
					SetPlayerStatus("game");
				}
			}
			
			if (playerStatus.Equals("death") == true) {
			     
				// A falling player drops 0.38 per step and can still steer at 0.25. Once below
				// gamefieldYMin it restarts as a plain runner, and the clamp below lifts it back
				// to the edge. With YMin -29, y -28.8 becomes -29.18, the player restarts, and y
				// is clamped to -29.
				float fallStep = -0.38f;
				gameObject.transform.Translate(new Vector3(0f,fallStep, 0f));
			     
				float moveStep = 0.25f;

				
				if (directionLeft == true) {
					transform.Translate(new Vector3(-moveStep, 0f, 0f));
				}
				if (directionRight == true) {
					transform.Translate(new Vector3(moveStep, 0f, 0f));
				}

				if (transform.position.y < gamefieldYMin) {
					SetPlayerStatus("game");
					playerRule = "runner";
					// Removes the "fall" and "DeathArea" tags set by SetPlayerStatus.
					name = "runner";
					displayVisualObject.transform.rotation = new Quaternion();
				}
			}
			
			// Switches within the same step, so the sinking below starts at once: 0.09 per step
			// for 1 s.
			if (playerStatus.Equals("littledeath") == true) {
				statusTimer = Time.time;
				playerStatus = "littledeathprocess";
			}
			
			if (playerStatus.Equals("littledeathprocess") == true) {
				float littleDeadValue = 0.09f;
				gameObject.transform.Translate(new Vector3(0f,-littleDeadValue, 0f));

				if (Time.time - statusTimer > 1.0f) {
					SetPlayerStatus("game");
				}
			}
						
			if (transform.position.x < gamefieldXMin) {
				transform.position = new Vector3(gamefieldXMin, transform.position.y, transform.position.z);
			}
			if (transform.position.x > gamefieldXMax) {
				transform.position = new Vector3(gamefieldXMax, transform.position.y, transform.position.z);
			}	
			if (transform.position.y < gamefieldYMin) {
				transform.position = new Vector3(transform.position.x, gamefieldYMin, transform.position.z);
			}
			if (transform.position.y > gamefieldYMax) {
				transform.position = new Vector3(transform.position.x, gamefieldYMax, transform.position.z);
			}	
			
			// Applied after the general clamp, so the narrower god limits win.
			if (playerRule.Equals("god")) {
				if (transform.position.x < gamefieldXMinGod) {
					transform.position = new Vector3(gamefieldXMinGod, transform.position.y, transform.position.z);
				}
				if (transform.position.x > gamefieldXMaxGod) {
					transform.position = new Vector3(gamefieldXMaxGod, transform.position.y, transform.position.z);
				}	
			}
			
		}
		
		// The shadowing local in SetPlayerStatus means only this line updates the field.
		playerStatusOld = playerStatus;
		
		if (displayRunnerObject.renderer.enabled == false) {
			displayRunnerObject.renderer.enabled = true;
		}
		
		// Bots never time out.
		if (!isBot) {
			DoActivity();
		}
	}

	private void DoActivity()
	{
		// A human player is deactivated after 30 seconds without a command; any command refreshes
		// timeLastUpdate through LatestUpdateTime and reactivates it here, unless it was destroyed.
		if (Time.time - timeLastUpdate > timeToBecomeInactive) {
			if (activeObject == true) {
				activeObject = false;
				// An inactive object gets no FixedUpdate, so only a later LatestUpdateTime call
				// can bring it back.
				gameObject.SetActiveRecursively(false);
				wasDeactivated = true;
			}
		} else {
			// Destroyed players stay inactive for good.
			if (activeObject == false && !deviceId.EndsWith("_disabled")) {
				ReactivatePlayer();
			}
		}
	}
	
	/// <summary>
	/// Brings a timed-out player back as a runner with score 0 at the spawn point.
	/// </summary>
	public void ReactivatePlayer()
	{
		// Set before StartGameObject, whose nested DoActivity call would otherwise call
		// ReactivatePlayer again.
		activeObject = true;
		score = 0;
		
		gameObject.SetActiveRecursively(true);
		
		StartGameObject();
		
		BeamToStartPosition();
		
		infoHighscoreObject.renderer.enabled = true;
		playerRule = "runner";
		
		UpdateGUI();
	}
	
	public void BeamToStartPosition()
	{
		// Keeps the current z and takes only x and y from the spawn point.
		GameObject spawnPoint = GameObject.Find("PlayerSpawnPoint");
		
		gameObject.transform.position = new Vector3(spawnPoint.transform.position.x, spawnPoint.transform.position.y, transform.position.z);
	}
	
	/// <summary>
	/// Stores the text and an absolute expiry time: ShowMessage("+1", 0.4) at 10 s hides at the
	/// first UpdateMessage after 10.4 s. The text mesh only changes on the next UpdateGUI, which is
	/// why callers follow with it.
	/// </summary>
	public void ShowMessage(string imessage, float timeInSecs)
	{
		message = string.Empty + imessage;
		messageTimer = Time.time + timeInSecs;
		
		infoMessage.renderer.enabled = true;
	}
	
	public void UpdateMessage()
	{
		if (Time.time > messageTimer) {
			infoMessage.renderer.enabled = false;
		}		
	}
	
	/// <summary>
	/// Entry point for client commands. Handling comes first and the activity refresh after, so a
	/// command sent while inactive is dropped but reactivates the player.
	/// </summary>
	public void DoAction(string command)
	{
		bool flagLocal = false;
		
		// Any command turns a bot into a human player for good.
		isBot = false;
		
		if (flagLocal) {
			print("PlayerSpeedRace.DoAction(" + command + ")");	
		}
		
		
		DoActionRunnerGame(command);
		
		LatestUpdateTime();
	}
	
	/// <summary>
	/// Movement, shoot, destroy and ping are matched exactly. "[action:value]" commands are split
	/// by GetActionOrValue. Anything else is printed, except "[pingme]".
	/// </summary>
	public void DoActionRunnerGame(string command)
	{
		bool flagLocal = false;
		
		if (flagLocal) {
			print("DoActionRunnerGame( " + command + " )");	
		}
		
		bool flagCommandFound = false;
		
		// Commands for an inactive player are dropped, but DoAction still refreshes the activity
		// time afterwards, which reactivates a player that was not destroyed.
		if (!activeObject) {
			return;
		}
		
		if (command.Equals("[actionleftstart]")) {
			flagCommandFound = true;
			directionLeft = true;
		}
		
		if (command.Equals("[actionleftstop]")) {
			flagCommandFound = true;
			directionLeft = false;
		}
		
		if (command.Equals("[actionrightstart]")) {
			flagCommandFound = true;
			directionRight = true;
		}
		
		if (command.Equals("[actionrightstop]")) {
			flagCommandFound = true;
			directionRight = false;
		}
		
		// Fires only with a collected shoot extra. It spawns the shot at this position, passes the
		// direction with StartShoot, and clears it, so each extra gives one shot.
		if (command.Equals("[actionshootstart]")) {
			flagCommandFound = true;
			
			if (!shootType.Equals(string.Empty)) {
				UpdateGUI();
				
				GameObject shot = (GameObject) Instantiate(extraPrefabShoot, transform.position, Quaternion.identity);
				shot.SendMessage("StartShoot", shootType);
				
				shootType = string.Empty;
				
				UpdateGUI();	
			}
			
		}
		
		// Marks the player inactive for good and destroys its display objects. The Runner object
		// itself remains.
		if (command.Equals("[destroy]")) {
			flagCommandFound = true;
			activeObject = false;
			deviceId = deviceId + "_disabled";
			
			print("-----------------DESTROY!!");
			
			disableThisObject ();
		}
		
		if (GetActionOrValue(command, true).Equals("[setname]")) {
			if (flagLocal) {
				print(
					"new name: "
					+ GetActionOrValue(command, false)
					);	
			}
			
			// "[setname:Big Bob]" becomes "BigBob". Spaces are removed and names over 12
			// characters are cut to 12 plus a dot, though the label shows only five.
			deviceNickname = GetActionOrValue(command, false);
			deviceNickname = deviceNickname.Replace(" ",string.Empty);
			
			int maxNickNameLength = 12;
			if (deviceNickname.Length > maxNickNameLength) {
				deviceNickname = deviceNickname.Substring(0, maxNickNameLength);
				deviceNickname = deviceNickname + ".";
				
			}
		
			ShowingStartingUp();
			
			UpdateGUI();
			
			flagNewName = true;
			
			flagCommandFound = true;
		}
		
		if (GetActionOrValue(command, true).Equals("[setcolor]")) {
			flagLocal = false;
			if (flagLocal) {
				print(
					"new color: "
					+ GetActionOrValue(command, false)
					);	
			}
			
			// "[setcolor:255,128,0]" sets red 255, green 128 and blue 0. With a single comma only
			// red changes. int.Parse throws on non-numbers, and the values are not range-checked.
			string actionValue = GetActionOrValue(command, false);
			int colorDividerCharPosition = 0;
			colorDividerCharPosition = actionValue.IndexOf(",");
			if (colorDividerCharPosition != -1) {
				colorRed = int.Parse(actionValue.Substring(0, colorDividerCharPosition));
				actionValue = actionValue.Substring(colorDividerCharPosition+1);
				
				colorDividerCharPosition = actionValue.IndexOf(",");
				if (colorDividerCharPosition != -1) {
					colorGreen = int.Parse(actionValue.Substring(0, colorDividerCharPosition));
					actionValue = actionValue.Substring(colorDividerCharPosition+1);
					colorBlue = int.Parse(actionValue);
				}
			}
			
			UpdateGUI();
			
			flagCommandFound = true;
		}
		
		if (!flagCommandFound) {
			
			if (command.Equals("[pingme]")) {
				return;
			}
			
			print("PlayerSpeedRace.CouldNotFind: " + command); 
			
		}
	}

	public void disableThisObject()
	{
		gameObject.renderer.enabled = false;
		displayVisualObject.renderer.enabled = false;
		displayNameObject.renderer.enabled = false;
		
		Destroy(displayVisualObject);
		Destroy(displayNameObject);
		Destroy(infoObject);
	}
	
	/// <summary>
	/// Strips the first and last characters and splits at the first colon: "[a:b:c]" gives action
	/// "[a]" and value "b:c". Without a colon the action is the whole command and the value is
	/// empty. Strings shorter than two characters make Substring throw.
	/// </summary>
	public string GetActionOrValue(string actionandvalue, bool flagAction)
	{
		string myCommandAction = actionandvalue.Substring(1, actionandvalue.Length-2);
		int splitCharPosition = myCommandAction.IndexOf(":");
		
		if (splitCharPosition != -1) {
			// "setname:Bob" yields action "setname" and value "Bob"; the action is returned as
			// "[setname]".
			string retAction = myCommandAction.Substring(0, splitCharPosition);
			string retValue = myCommandAction.Substring(splitCharPosition+1);
			
			if (flagAction) {
				return "[" + retAction + "]";
			} else {
				return retValue;	
			}
				
		}
			
		
		if (flagAction) {
			return actionandvalue;
		} else {
			return string.Empty;
		}
		
	}

	/// <summary>
	/// Order per step: state movement, message expiry, animation every 0.1 s, then forward running
	/// and bot steering.
	/// </summary>
	void FixedUpdate ()
	{
		bool flagLocal = false;
		
		UpdatePlayerByStatus();
		
		UpdateMessage();
		
		// animation
		if (Time.time - animationTimer > 0.1) {
			// Walk and top cycles loop 0 to 3 and the falling cycle loops 0 to 4. A player whose
			// name contains "fall" uses the falling cycle.
			if (playerRule.Equals("runner")) {
				if (name.IndexOf("fall") == -1) {
					if (animationIndex > 2) {
						animationIndex = 0;
					} else {
						animationIndex = animationIndex + 1;	
					}
					displayRunnerObjectScript.spriteId = displayRunnerObjectScript.GetSpriteIdByName("walkcycle" + animationIndex);
					
				} else {
						
					if (animationIndex > 3) {
						animationIndex = 0;
					} else {
						animationIndex = animationIndex + 1;	
					}
					displayRunnerObjectScript.spriteId = displayRunnerObjectScript.GetSpriteIdByName("fallingcycle" + animationIndex);
				}
			}
			
			if (playerRule.Equals("god")) {
				if (animationIndex > 2) {
					animationIndex = 0;
				} else {
					animationIndex = animationIndex + 1;	
				}
				displayRunnerObjectScript.spriteId = displayRunnerObjectScript.GetSpriteIdByName("topcycle" + animationIndex);
			}
			
			animationTimer = Time.time;
		}
		
		if (flagLocal) {
			print("FixedUpdate(" + deviceNickname + ") "
				+ directionLeft + "/" + directionRight)	;
		}
		
		if (activeObject == true) {
			
			// A human runner in "game" climbs 0.3 per step. A god only rescales here, while
			// sideways moves come from the direction flags.
			if (!isBot) {
				// runner
				
					if (playerRule.Equals("runner") && playerStatus.Equals("game")) {
						
						float speedY = 0.3f;
						
						transform.Translate(new Vector3(0f, speedY, 0f));
						
						speedUpOnDistance(speedY);

					}
				
				// god
				if (playerRule == "god") {
						
						godSideBySide();

				}
				
			} 
					
			if (isBot) {
				
				// A bot god moves toward the x of the runner GameLogic returns, or toward 0 if
				// there is none. At equal x it moves left.
				if (playerRule.Equals("god") ) {
					
					Runner runnerObj = gameLogicObjectScript.getNearestRunnerByIndex(this, "runner", "game", 2);
					
					float botPosition = gameObject.transform.position.x;
					float enemyPosition = 0;
					if (runnerObj != null) {
						enemyPosition = runnerObj.gameObject.transform.position.x;
					}
					
					if ((botPosition < enemyPosition)) {
						directionLeft = false;
						directionRight = true;
					} else {
						directionLeft = true;
						directionRight = false;
					}
					
					godSideBySide ();
					
				}
				
				if (playerRule.Equals("runner") && playerStatus.Equals("game")) {
					
					float speedY = 0.3f;
					
					transform.Translate(new Vector3(0f, speedY, 0f));
					
					speedUpOnDistance(speedY);
											
					
					// There is a 10% chance per step to reroll: 15% right, 15% left and 70%
					// straight.
					if (
						Random.Range(0f, 50f) < 5f
						) {
						float directionRoll = Random.Range(0f, 20f);
						if (directionRoll < 3f) {
							directionLeft = false;
							directionRight = true;
						} else {
							if (directionRoll < 6f) {
								directionLeft = true;
								directionRight = false;
							} else {
								directionLeft = false;
								directionRight = false;
							}
						}
					}
						

				}
				
			}
		}
	
	}
	
	/// <summary>
	/// Recomputes the god scale from scaleStart every call. A distance of -1 counts as no other
	/// god. With scaleStart 1,1,1 the result is 2.5,1.5,1, or 3.5,2,1 within 5 units of another
	/// god.
	/// </summary>
	public void godSideBySide()
	{
		float calcFactorGodX = factorGodX;
		float calcFactorGodY = factorGodY;
		
		float runnerDistance = gameLogicObjectScript.distanceToNextObject(this, "god");
		if (runnerDistance != -1) {
			if (runnerDistance < 5) {
				calcFactorGodX = factorGiganticX;
				calcFactorGodY = factorGiganticY;
			}
		}

		Vector3 newScale = new Vector3(scaleStart.x * calcFactorGodX, scaleStart.y * calcFactorGodY, scaleStart.z);
		transform.localScale = newScale;
	}
	
	/// <summary>
	/// Repeats the forward step when another runner is under 5 units away, so a runner covers 0.6
	/// instead of 0.3 per step.
	/// </summary>
	public void speedUpOnDistance(float speedY)
	{
		float runnerDistance = gameLogicObjectScript.distanceToNextObject(this, "runner");
		if (runnerDistance != -1) {
			if (runnerDistance < 5) {
				transform.Translate(new Vector3(0f, speedY, 0f));
			}
		}
	}

	void Update ()

	{



	}
	
	public void DoIndirectMove()
	{

	}
	
	/// <summary>
	/// Restarts the timers and zeroes the score.
	/// </summary>
	public void StartGameObject()
	{
		print (" StartGameObject()" );
		StartTime();
		score = 0;
		UpdateGUI();
		
	}
	
	/// <summary>
	/// Runs DoActivity at once, because an inactive object's FixedUpdate would not.
	/// </summary>
	public void LatestUpdateTime()
	{
		timeLastUpdate = Time.time;
		DoActivity();
	}

	
	/// <summary>
	/// Reacts to the touched object's name. Several substrings can match one name, and each
	/// matching branch runs.
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		string triggerName = other.gameObject.name;

		// extra-box-bag show content
		if (triggerName.IndexOf("ShowBag") != -1) {
			
			// is bag consumend?
			if (!checkTrigger(other.gameObject)) {
				
				// new object (move up) ... shows the bag-content
				Vector3 boxShowBagMove = new Vector3(0f, 10f, 0f);
				// Spawns the bag content 10 units above and parents it to Scene.
				GameObject bagExtra = (GameObject) Instantiate(boxShowBagExtra, transform.position + boxShowBagMove, Quaternion.identity);
				bagExtra.transform.parent = GameObject.Find("Scene").transform;
			}
			
			addTrigger(other.gameObject);
			
		}
		
		if (triggerName.IndexOf("Ball") != -1) {
			other.gameObject.SendMessage("StartKick");
		}
		
		bool flagStop = false;
		
		if (triggerName.IndexOf("Turn") != -1) {
			// "oil" is stored as the timed "oilrotating" state.
			SetPlayerStatus("oil");
		}
		
		if (triggerName.IndexOf("DeathArea") != -1) {
			
			// A runner falling with "_fall" in its name that hits a non-falling runner earns the
			// takedown point. The runner hit then dies too.
			if ((!playerRule.Equals("god")) 
				&& (triggerName.IndexOf("_fall") != -1)
				&& (name.IndexOf("_fall") == -1)
				) {
				Runner currRunner = other.gameObject.GetComponent( typeof( Runner ) ) as Runner;
				if (currRunner != null) {
					if (!currRunner.playerRule.Equals("god")) {
						currRunner.addEvent("pointtakensomeonewithyou");
					}
				}
			}
			
			if (playerRule.Equals("runner")) {
				
				Vector3 crashPoint = GetComponent<Collider>().ClosestPointOnBounds(transform.position);
				ShowCrashAt(crashPoint);
				
				// Gods are named "DeathArea_God", so touching one kills a runner and awards points
				// through pointsForGods.
				if (triggerName.IndexOf("_God") != -1) {
					// from god
					gameLogicObjectScript.pointsForGods();
				}
							
				SetPlayerStatus("death");
				
				// Plays only when an AudioSource is attached.
				if (audio) {
					audio.Play ();
				}
			}
			
			if (playerRule.Equals("god")) {
				
			}
			
			flagStop = true;
		}
		
		// Any Extra adds 5 points and is destroyed.
		if (triggerName.IndexOf("Extra") != -1) {
			
			print("Collect an Extra!!!");
			
			addExtra();
			
			Destroy(other.gameObject);
			flagStop = true;

			if (triggerName.IndexOf("ExtraShoot") != -1) {
				
				// check if player already has a shoot bonus
				if (shootType.Equals(string.Empty)) {
					// Random.Range(0, 3) yields 0 for left, 1 for right and 2 for up, each about a
					// third. A held direction is kept.
					shootType = "up";
					int shootTypeRnd = Random.Range(0, 3);
					if (shootTypeRnd == 0) {
						shootType = "left";	
					}
					if (shootTypeRnd == 1) {
						shootType = "right";	
					}
				
					UpdateGUI();
				}
			}
		}
		
		if (triggerName.IndexOf("Heaven") != -1) {
			if (playerRule.Equals("runner")) {
			
			// The runner becomes a god, drops 4 units and is renamed so its collider kills
			// runners. It earns 3 points, and a bot god stops steering.
			playerRule = "god";
			becameGod = true;
			
			transform.Translate(new Vector3(0f, 
											-4f,
											0f));
			
			name = "DeathArea_God";
			
			if (playerRule.Equals("god") && isBot) {
				directionLeft = false;
				directionRight = false;				
			} 
				
			addEvent("upinheaven");
			
			int ratioMax = gameLogicObjectScript.getRatioMax();
			int godsNumber = gameLogicObjectScript.countPlayerTypes("god");
			int godsNumberTooMuch = godsNumber - ratioMax;
			
			// When gods exceed ratioMax, the god GameLogic picks is turned into a falling runner
			// and pushed down 5 units. A second one follows when two or more too many remain:
			// ratioMax 2 with a count of 4 gives 2.
			if (godsNumber < ratioMax+1) {
			} else {
				// ratio - one time down
				Runner runnerObj = gameLogicObjectScript.getNearestRunnerByIndex(this, "god", "game", 2);
				if (runnerObj != null) {
					runnerObj.playerRule = "runner";
					runnerObj.SetPlayerStatus("death");
					runnerObj.gameObject.transform.Translate(new Vector3(0f, 
											-5f,
											0f));
				}
				
				if (godsNumberTooMuch > 1) {
					// one time down second
					runnerObj = gameLogicObjectScript.getNearestRunnerByIndex(this, "god", "game", 2);
					if (runnerObj != null) {
						runnerObj.playerRule = "runner";
						runnerObj.SetPlayerStatus("death");
						runnerObj.gameObject.transform.Translate(new Vector3(0f, 
												-5f,
												0f));
					}
				}
			}
			
			UpdateGUI();
			} // end only runner
			
			flagStop = true;
		}
		
		
		
		// A player hit by a "Hit" object dies, sends a beep to its client, scores 1 point and
		// destroys the object. A player already falling ignores it.
		if (triggerName.IndexOf("Hit") != -1) {
			if (name.IndexOf("fall") == -1) {
				SetPlayerStatus("death");

				sendActionToClient("[playsoundbeep]");
				
				score = score + 1;
				ShowMessage("+1", messageTime);
				UpdateGUI();
				
				Destroy(other.gameObject);
				flagStop = true;
			}
		}
		
		if (flagStop && !standardGamePlay) {
			directionLeft = false;
			directionRight = false;
			directionUp = false;
			directionDown = false;
		}
		
	}
	
	/// <summary>
	/// In "game", each stay callback pushes 0.2 in every direction the name contains.
	/// </summary>
	public void OnTriggerStay(Collider other)
	{
		string triggerName = other.gameObject.name;
		
		if (playerStatus.Equals("game")) {
			
			if (triggerName.IndexOf("Up") != -1) {
				transform.Translate(new Vector3(0f,0.2f,0f));
			}
			if (triggerName.IndexOf("Right") != -1) {
				transform.Translate(new Vector3(0.2f,0,0));
			}
			if (triggerName.IndexOf("Left") != -1) {
				transform.Translate(new Vector3(-0.2f,0,0));
			}
			
			if (triggerName.IndexOf("Down") != -1) {
				transform.Translate(new Vector3(0f,-0.2f,0));
			}
			
		}
		
	}

	/// <summary>
	/// Scores: "upinheaven" +3, "godbringingdownother" +5, and "pointtakensomeonewithyou" +1 for
	/// the first ten only. The eleventh shows "TOO\nMUCH" with no points.
	/// </summary>
	public void addEvent(string ev)
	{
		bool flagLocal = false;
		if (flagLocal) {
			print(
				"Runner.addEvent( "
				+ ev + " )"
				);	
		}
		
		if (ev.Equals("upinheaven")) {
			ShowMessage("+3", messageTime);
			score = score + 3;
		}
		
		if (ev.Equals("pointtakensomeonewithyou")) {
			if (otherRunnersTakenDown < 10) {
				ShowMessage("+1", messageTime);
				score = score + 1;
			} else {
				ShowMessage("TOO\nMUCH", messageTime);
			}
			otherRunnersTakenDown = otherRunnersTakenDown + 1;
		}
		
		
		if (ev.Equals("godbringingdownother")) {
			ShowMessage("+5", messageTime);
			score = score + 5;
		}
		

		
		UpdateGUI();
		
	}
	
	public void addExtra()
	{
		score = score + 5; 
		ShowMessage("+5", messageTime);
		
		UpdateGUI();
	}
	
	/// <summary>
	/// Sent straight through GameLogic rather than the polled queue, for example "{234234}
	/// [playsoundbeep]".
	/// </summary>
	public void sendActionToClient(string action)
	{
		gameLogicObject.SendMessage("GameLogicToClient", "{" + deviceId + "} " + action);
	}
	
}
