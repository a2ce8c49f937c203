/*
 * Runs a local multiplayer game where phones send commands through an embedded web server and the
 * keyboard can act as two extra players. Command strings are parsed into an action and a device
 * id. The device id finds or creates a Runner in a shared player list, and the Runner then carries
 * out the action. Each frame, Update ranks the active runners by score and passes queued replies
 * back to the web server. FixedUpdate drives the intro, game and gameover states: it checks the
 * win score, restarts 20 seconds after a win, plays sounds from runner flags, and rebuilds the
 * on-screen score list from the ranks that Update computed.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using System.Net.Sockets;

public class GameLogic : MonoBehaviour {
	
	/// <summary>
	/// Prefab that AddNewPlayer instantiates for each new device; it must carry a Runner component.
	/// </summary>
	public Transform playerRacePrefab;		
	
	private float timeStart;
	private float timeStartGame;
	
	public GameObject guiReadMeSmall;
	private tk2dTextMesh guiReadMeSmallScript;

	public GameObject guiReadMeBig;
	private tk2dTextMesh guiReadMeBigScript;
	
	/// <summary>
	/// Toggled by ToggleAdmin and read by OnGUI to show or hide the connection info labels.
	/// </summary>
	private bool flagAdminArea = false;
	
	public GameObject webserverObject;
	public Webserver webserverObjectScript;
	
	/// <summary>
	/// Holds one of "intro", "game" or "gameover". Change it only through SetGameStatus, so the
	/// intro object is destroyed and the restart deadline is set.
	/// </summary>
	private string gameStatus = "intro";
	private string oldGameStatus = "";
	
	public GameObject gameMessage;
	private float gameMessageTime = 0;
	private tk2dTextMesh gameMessageScript;
	
	public GameObject highscoreGameObject;
	private tk2dTextMesh highscoreScriptBest10;

	/// <summary>
	/// Runner that most recently took rank 1; a "highscore" message follows its position while that
	/// message is shown.
	/// </summary>
	private Runner highscoreObjectScript;

	/// <summary>
	/// Next player number. AddNewPlayer increments it before DoAction writes the label, so the
	/// first new device is labelled "NR.2".
	/// </summary>
	public int playerId = 1;
	
	/// <summary>
	/// A runner wins once its score reaches this value; checkForScores tests score &gt; winScore-1.
	/// </summary>
	private int winScore = 100; 
	
	/// <summary>
	/// Runner currently marked by the "comingin" object; it is cleared once comingInTime has
	/// passed.
	/// </summary>
	private Runner comingin = null;
	private GameObject cominginSpot;
	
	/// <summary>
	/// Makes the first left-arrow press also send a setname action for the keyboard player.
	/// </summary>
	private bool firstUsedCursor = false;
	
	private bool someoneWon = false;
	private Runner  winner = null;
	
	private int cCounter = 0;
	
	private string connectionNameWlanEthernet = "local";
	
	private bool flagDoPing = false;
	
	private bool newActualIPVersion = true;
	
	private System.Net.IPHostEntry IPHost;
	private string actualServerIp = "";
	private string actualServerURL = "";
	private string strNewIp = "";
	
	private int webserverPort = 9999;
	private int actualServerWebsocketPort = 9000;
	
	/// <summary>
	/// When true, Update drains each active runner's outgoing command queue into the web server.
	/// The value is also copied to the web server in Start.
	/// </summary>
	private bool webserverUserInteraction = false;

	/// <summary>
	/// Every Runner added by addNewPlayerScript, in join order. No code in this class removes
	/// entries, so every loop also skips inactive runners by checking activeObject.
	/// </summary>
	private ArrayList arrPlayers = new ArrayList();
	
	private string gameType = "race";
	
	private float gamefieldSpeed = 0.03f;
	private float gamefieldXMin = -40;
	private float gamefieldXMax = 40;
	private float gamefieldYMin = -40;
	/// <summary>
	/// Before StartLevel this value is read as a fraction of the field height; StartLevel replaces
	/// it with an absolute Y.
	/// </summary>
	private float gamefieldYStart = 20;
	private float gamefieldYMax = 40;
	
	private string gameMessageType = "";
	
	public Vector3 gameMessagePosition = new Vector3(0,0,0);
	private GameObject won;
	private GameObject spot;
	private float comingInTime = 0;
	/// <summary>
	/// Time.time after which FixedUpdate restarts a finished game; it is set only when the status
	/// first becomes "gameover".
	/// </summary>
	private float gameoverTimeNewStart = 0;
	
	/// <summary>
	/// Remembers the previous status so the 20-second restart deadline is set only on the change
	/// into "gameover", not when "gameover" is set again. Entering "game" clears the ticker and the
	/// restart countdown text. Any status other than "intro" destroys the object named "intro";
	/// after the first time, Find returns nothing to destroy.
	/// </summary>
	void SetGameStatus(string newGameStatus) {
		oldGameStatus = gameStatus;
		
		gameStatus = newGameStatus;
		print("SetGameStatus( "+newGameStatus+" )");
		
		if(!gameStatus.Equals("intro")) {
			GameObject obj = GameObject.Find("intro");
			Destroy(obj);
		}
		
		if(!oldGameStatus.Equals("gameover") && gameStatus.Equals("gameover")) {
			gameoverTimeNewStart = Time.time + 20;
		}
		
		if(gameStatus.Equals("game")) {
			GameObject ticker = GameObject.Find("ticker");
			tk2dTextMesh tickerScript = ticker.GetComponent<tk2dTextMesh>();
			tickerScript.text = "";	
			tickerScript.Commit();
			
			GameObject startingUp = GameObject.Find("startingup");
			tk2dTextMesh startingUpScript = startingUp.GetComponent<tk2dTextMesh>();
			startingUpScript.text = "";	
			startingUpScript.Commit();
		}
	}
	
	// Use this for initialization
	void Start () {
		// Keeps this object, and the runners parented under it, alive across scene loads.
		DontDestroyOnLoad(transform.gameObject);	
		
		if(newActualIPVersion) {
			actualServerIp = ""+Network.player.ipAddress;
		} else {
			
		}
		
		// Port 80 is replaced by 9999 only when running in the editor; builds keep the configured
		// port.
		if(Application.isEditor && webserverPort==80) {
			webserverPort = 9999;
		}
		
		if(guiReadMeSmall!=null) {
			guiReadMeSmallScript = guiReadMeSmall.GetComponent<tk2dTextMesh>();		
			guiReadMeBigScript = guiReadMeBig.GetComponent<tk2dTextMesh>();		
			this.UpdateReadMeGUI();
		}
		
		gameMessageScript = gameMessage.GetComponent<tk2dTextMesh>();		
		this.DoGameMessage("message", "Starting up now ...");
		
		highscoreScriptBest10 = highscoreGameObject.GetComponent<tk2dTextMesh>();
		if(highscoreScriptBest10==null) {
			print("highscoreObject not found!");
		}
		
		this.timeStart = Time.time;
		this.timeStartGame = this.timeStart+240;
		
		
		print("Webserver.Startup("+this.webserverPort+") ");
		// Port and IP must reach the Webserver object before StartServer, because they are sent as
		// messages in this order.
		webserverObject.SendMessage("SetPort", this.webserverPort);
		webserverObject.SendMessage("SetIP", this.actualServerIp);
		webserverObject.SendMessage("StartServer");
		
		webserverObjectScript = webserverObject.GetComponent<Webserver>();		
		
		// Back reference that lets the web server pass player commands into this object.
		webserverObjectScript.gameLogicObjectScript = this;
		
		webserverObjectScript.prefUserInteraction = this.webserverUserInteraction;
		
		// The status is still "intro" here, so RestartGame resets runners and the ticker without
		// switching to "game".
		RestartGame();
	}
	
	/// <summary>
	/// Stores a host name that replaces the raw IP in the small help text, then redraws that text.
	/// </summary>
	public void setServerURL(string serverURLName) {
		this.actualServerURL = serverURLName;
		this.UpdateReadMeGUI();
	}
	
	/// <summary>
	/// Rebuilds both help texts. Port 80 drops the ":port" suffix, so 9999 gives ":9999" and 80
	/// gives nothing. The small text shows the server URL when one is set and the IP otherwise. The
	/// big text always shows the IP with the suffix. Nothing happens if the small text mesh was not
	/// found in Start.
	/// </summary>
	public void UpdateReadMeGUI() {
		if(guiReadMeSmallScript!=null) {
				string strPortUrl = ":"+webserverPort;
				if(webserverPort==80) {
					strPortUrl = "";
				}
				
				string servIP = actualServerIp;
				if(!actualServerURL.Equals("")) {
					servIP = actualServerURL;
				}
				
				
				string strText = "";
				strText += "PLAY>  WLAN:"+connectionNameWlanEthernet+" > BROWSER: ";
				if(actualServerURL.Equals("")) {
					strText += "http://"+actualServerIp+strPortUrl+"";
				}
				if(!actualServerURL.Equals("")) {
					strText += "http://"+actualServerURL;
				}
				guiReadMeSmallScript.text = strText;				
				guiReadMeSmallScript.Commit();
				
				
				if(guiReadMeBig) {
					string strTextBig = "HOW TO START:";
					strTextBig += "\n";
					strTextBig += "\n1. SELECT WLAN: ";
					strTextBig += "\n";					
					strTextBig += "\n["+connectionNameWlanEthernet+"]";
					strTextBig += "\n";					
					strTextBig += "\n2. OPEN BROWSER ";	
					strTextBig += "\n";					
					strTextBig += "\n    - IPHONE (SAFARI)";
					strTextBig += "\n    - WIN/MAC: SAFARI";					
					strTextBig += "\n";					
					strTextBig += "\n3. ENTER URL & RETURN";
					strTextBig += "\n";					
					strTextBig += "\n["+actualServerIp+""+strPortUrl+"]";					
					strTextBig += "\n";									
					strTextBig += "\n4. WAIT FOR STARTING ";
					strTextBig += "\n    GAME";					
					strTextBig += "\n";
					strTextBig += "\n5. PLAY";
					guiReadMeBigScript.text = strTextBig;				
					guiReadMeBigScript.Commit();
				}
		}
	}
	
	public void SetSpeed(float arg) {
		// The speed is stored and sent to every existing runner.
		this.gamefieldSpeed = arg;
		
		UpdateAllClients();
	}	
	
	/// <summary>
	/// This setter and the others below only store the value. Runners receive it on the next
	/// UpdateAllClients, for example through StartLevel or SetSpeed.
	/// </summary>
	public void SetMinPositionX(float arg) {
		this.gamefieldXMin = arg;	
	}
	
	public void SetMinPositionY(float arg) {
		this.gamefieldYMin = arg;	
	}
	
	public void SetMaxPositionX(float arg) {
		this.gamefieldXMax = arg;	
	}	
	
	public void SetMaxPositionY(float arg) {
		this.gamefieldYMax = arg;	
	}	
	
	public void SetStartHeight(float arg) {
		this.gamefieldYStart = arg;	
	}
	
	/// <summary>
	/// Turns the stored start height from a fraction into an absolute Y, then pushes the bounds to
	/// all runners and zeroes their scores. With YMin -40, YMax 40 and a fraction of 0.25, the
	/// start becomes -40 + 80*0.25 = -20. A second call reads -20 as a fraction again, so call it
	/// once per level.
	/// </summary>
	public void StartLevel() {
		float fieldHeight = this.gamefieldYMax-this.gamefieldYMin;
		this.gamefieldYStart = this.gamefieldYMin + (fieldHeight*this.gamefieldYStart);
		
		print("StartLevel("+this.gamefieldXMin+","+this.gamefieldYMin+"/"+this.gamefieldYMin+","+this.gamefieldYMax+") - "+this.gamefieldYStart);
		this.UpdateAllClients();
		
		this.ResetAllClients();
	}
	
	public void UpdateAllClients() {
		if(this.arrPlayers.Count>0) {
			for(int n=0;n<this.arrPlayers.Count;n++) {
				Runner tmpPlayerObj = (Runner)this.arrPlayers[n];
				UpdateClient(tmpPlayerObj);
			}
		}
	}
	
	/// <summary>
	/// Copies the field bounds and speed into one runner. The start height is not copied.
	/// </summary>
	public void UpdateClient(Runner obj) {
		obj.gamefieldXMin = this.gamefieldXMin;		
		obj.gamefieldXMax = this.gamefieldXMax;		
		obj.gamefieldYMin = this.gamefieldYMin;		
		obj.gamefieldYMax = this.gamefieldYMax;	
		obj.gameLogicSpeed = this.gamefieldSpeed;	
	}
	
	
	/// <summary>
	/// Zeroes every runner's score, active or not.
	/// </summary>
	public void ResetAllClients() {
		if(this.arrPlayers.Count>0) {
			for(int n=0;n<this.arrPlayers.Count;n++) {
				Runner tmpPlayerObj = (Runner)this.arrPlayers[n];
				tmpPlayerObj.score = 0;
			}
		}
	}
	
	
	public void SetRunnerToSpawnPoint(Runner obj) {
		// Keeps the runner's own z so its draw depth is unchanged.
		obj.gameObject.transform.position = new Vector3(-6.3f,-23.3f,obj.gameObject.transform.position.z);		
	}
	
	public void DoGameMessage(string igameMessageType, string message) {
		this.DoMessagePosition(igameMessageType, message, new Vector3(0,0,0));
	}
	
	/// <summary>
	/// Shows a message at vec and records when it was shown and its type. DoGameMessageUpdate hides
	/// it after 3 seconds.
	/// </summary>
	public void DoMessagePosition(string igameMessageType, string message, Vector3 vec) {
		gameMessageTime = Time.time;
		gameMessageType = igameMessageType;
		
		this.SetMessagePosition(vec);
		gameMessageTime = Time.time;
		gameMessage.renderer.enabled = true;
		gameMessageScript.text = ""+message;
		gameMessageScript.Commit();
	}
	
	public void SetMessagePosition(Vector3 vec) {
		gameMessage.transform.position = vec;
	}
	
	/// <summary>
	/// Hides the message once it is older than 3 seconds. Until then, a "highscore" message follows
	/// the current leader at 2 units to its right.
	/// </summary>
	public void DoGameMessageUpdate() {			
		float messageAge = Time.time-gameMessageTime;
		
		if(messageAge>3) {
			gameMessage.renderer.enabled = false;
		} else {
			if(gameMessageType.Equals("highscore") && highscoreObjectScript!=null) {
				this.SetMessagePosition(highscoreObjectScript.transform.position+new Vector3(2,0,0));
			}
		}
	}
	
	public void ToggleAdmin() {
		flagAdminArea = !flagAdminArea;
	}
	/// <summary>
	/// Draws 20-pixel-spaced labels starting at the top-left of a 400-pixel square centred on the
	/// screen.
	/// </summary>
	public void OnGUI()			{
		if(flagAdminArea) {
			int sizer = 400;
			int xPos = Screen.width / 2 - sizer / 2;
			int yPos = Screen.height / 2 - sizer / 2;
			
			GUI.Label (new Rect (xPos, yPos, 200, 150), "Actual IP:"+actualServerIp);
			yPos+= 20;
			GUI.Label (new Rect (xPos, yPos, 200, 150), "Web: http://"+actualServerIp+":"+webserverPort);
			yPos+= 20;
			GUI.Label (new Rect (xPos, yPos, 200, 150), "IP's:");
			yPos+= 20;
			yPos+= 40;
			GUI.Label (new Rect (xPos, yPos, 200, 150), "Webserversocket: "+webserverPort);
			yPos+= 20;
			GUI.Label (new Rect (xPos, yPos, 200, 150), "ServerWebsocket: "+actualServerWebsocketPort);
		}
	}	
	
	public void InputServiceToGameLogicDoActionWebserver(string strAction) {
		this.InputServiceToGameLogicDoAction(strAction);
	}
	
	/// <summary>
	/// Parses a path-like command. The default value is everything after the first "]/". For
	/// example, "/[actionleftstart]/42" gives action "[actionleftstart]" and value "42", and that
	/// value becomes the device id in DoAction. Later matches overwrite earlier ones. The doBreak
	/// check only guards the plain left and right keys.
	/// </summary>
	public void InputServiceToGameLogicDoAction(string strAction) {
		string actionPurified = strAction+"";
		
		string action = "";
		string actionValue = "";
		string actionDeviceId = "";
		
		int fromPos = 0;
		// If "]/" is missing, IndexOf returns -1 and the value becomes everything after the first
		// character.
		fromPos = actionPurified.IndexOf("]/");		
		actionValue = ""+actionPurified.Substring(fromPos+2);
		
		bool doBreak = false;
		
		string keyIs = "";
		
		
		keyIs = "[pingme]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		
		keyIs = "[destroy]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		
		keyIs = "[actionleftstart]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}

		
		keyIs = "[actionleftstop]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}

		keyIs = "[actionrightstart]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		keyIs = "[actionrightstop]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}	

		keyIs = "[actionupstart]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		keyIs = "[actionupstop]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}	

		keyIs = "[actiondownstart]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		keyIs = "[actiondownstop]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}

		keyIs = "[actionshootstart]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}
		
		keyIs = "[actionshootstop]";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			doBreak = true;
		}


		if(!doBreak) {
			keyIs = "[actionleft]";
			fromPos = actionPurified.IndexOf("/"+keyIs);
			if(fromPos!=-1) {
				action = keyIs;
				// For the plain left and right keys, the value starts right after the key itself
				// rather than after "]/".
				actionValue = ""+actionPurified.Substring(fromPos+1+keyIs.Length);
				doBreak = true;
			}
		
			keyIs = "[actionright]";
			fromPos = actionPurified.IndexOf("/"+keyIs);
			if(fromPos!=-1) {
				action = keyIs;
				actionValue = ""+actionPurified.Substring(fromPos+1+keyIs.Length);
				doBreak = true;
			}
		}
		
		
		/* simple but working identify fast */
		keyIs = "[setname";
		// Keeps the whole bracket, including the name, as the action. For example,
		// "/[setname:BOB]/42" gives action "[setname:BOB]" and value "42". The first "]" in the
		// string marks the end, so the command must begin with this key.
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			int posFinish = actionPurified.IndexOf("]");			
			if(posFinish!=-1 && fromPos<posFinish) {
				action = actionPurified.Substring(fromPos+1,posFinish-fromPos-1)+"]";
			}
			
			
			actionValue = ""+actionPurified.Substring(posFinish+2);
			doBreak = true;
		}
		
		keyIs = "[setcolor";
		fromPos = actionPurified.IndexOf("/"+keyIs);
		if(fromPos!=-1) {
			action = keyIs;
			int posFinish = actionPurified.IndexOf("]");			
			if(posFinish!=-1 && fromPos<posFinish) {
				action = actionPurified.Substring(fromPos+1,posFinish-fromPos-1)+"]";
			}
			
			
			actionValue = ""+actionPurified.Substring(posFinish+2);
			doBreak = true;
		}
		
		// remove remaining / from value
		actionValue = actionValue.Replace("/", "");
		
		DoAction(action, actionValue, "todo");
	}
	
	/// <summary>
	/// Finds the runner for deviceId or creates one. A new runner is parented under this object,
	/// given the field bounds and placed at the "PlayerSpawnPoint" object. That placement overrides
	/// the fixed spot set by AddNewPlayer. The runner is then labelled and reactivated. An empty
	/// action still registers the device without sending it any action.
	/// </summary>
	public void DoAction(string action, string deviceId, string deviceName) {
		bool doDebug = false;
		
		if(doDebug) {
			print("DoAction( "+action+", "+deviceId+", "+deviceName+" )");
		}
		
		Runner objScript = CheckForDeviceId(deviceId, deviceName);
		if(objScript==null) {
			objScript = this.AddNewPlayer(deviceId, deviceName);
			objScript.gameObject.transform.parent = this.gameObject.transform;
			
			UpdateClient(objScript);
			
			GameObject tmpSpawn = GameObject.Find("PlayerSpawnPoint");
			
			objScript.gameObject.transform.position = new Vector3(tmpSpawn.transform.position.x, tmpSpawn.transform.position.y, objScript.gameObject.transform.position.z);			
			
			objScript.UpdateDisplayScripts();
			
			tk2dTextMesh nameText = objScript.displayNameObjectScript;
			nameText.text = "NR."+this.playerId;
			nameText.Commit();
			
			objScript.ReactivatePlayer();
			
			if(doDebug) {
				print("**** not found object found!");
			}
		}
		
		if(objScript!=null) {
			if(doDebug) {
				print("**** object found!");
			}
			
			/* Action: Object can set Playername */
			if(!action.Equals("")) {
				objScript.DoAction(action);
			}
		}
	}
	
	/// <summary>
	/// Linear search on deviceId that returns the first match or null. The name argument only
	/// appears in debug output.
	/// </summary>
	public Runner CheckForDeviceId(string deviceId, string deviceName) {
		bool doDebug = false;
		
		if(doDebug) {
			print(" CheckForDeviceId("+deviceId+", "+deviceName+" ) start: "+this.arrPlayers.Count);
		}
		
		if(arrPlayers.Count>0) {
			for(int n=0;n<this.arrPlayers.Count;n++) {
				Runner tmpPlayerObj = (Runner)this.arrPlayers[n];
				if(doDebug) {
					print("CheckForDeviceId() "+tmpPlayerObj.deviceId+" == "+deviceId);
				}
				
				if(tmpPlayerObj.deviceId.Equals(deviceId)) {
					return tmpPlayerObj;
				}
			}
		}
		
		
		return null;
	}
	
	/// <summary>
	/// Spawns the prefab at this object's position and adds it to the player list, which also
	/// starts its coming-in marker. playerId is incremented even when the prefab has no Runner, and
	/// in that case null is returned.
	/// </summary>
	public Runner AddNewPlayer(string deviceId, string deviceName) {
		Runner playerObjScript;
		
		Transform instance = Instantiate(playerRacePrefab, transform.position, Quaternion.identity) as Transform;
		GameObject playerObj = instance.gameObject;
		
		if(playerObj==null) {
			print("playerObj: is null");
		}
		
		playerObjScript = playerObj.GetComponent<Runner>();
		
		if(playerObjScript!=null) {
			playerObjScript.deviceId = deviceId;
			
			this.addNewPlayerScript(playerObjScript);
			
			
			this.SetRunnerToSpawnPoint(playerObjScript);			
		
		
		} else {
			print("AddNewPlayer-sCript not found!");
		}
		
		playerId++;
		
		return playerObjScript;
	}
	
	/// <summary>
	/// Points the coming-in marker at this runner for the next 5 seconds.
	/// </summary>
	public void SetNewComingIn(Runner newPlayerScript) {
		print ("new player");
		
		this.comingin = newPlayerScript;
		
		
		this.comingInTime = Time.time+5;
	}
	
	/// <summary>
	/// Refreshes the runner's display references before adding it, then marks it as newly arrived.
	/// </summary>
	public void addNewPlayerScript(Runner newPlayerScript) {
		newPlayerScript.UpdateDisplayScripts();
		this.arrPlayers.Add(newPlayerScript);
		
		SetNewComingIn(newPlayerScript);
	}
	
	// Update is called once per frame
	public void Update () {
		this.DoGameMessageUpdate();
		
		if(Input.GetKeyDown("left")) {
			DoAction("[actionleftstart]", "42", "");
			if(!firstUsedCursor) {
				firstUsedCursor = true;
				DoAction("[setname:PLAYERLEFT]", "42", "");
			}
		}
		
		if(Input.GetKeyUp("left")) {
			DoAction("[actionleftstop]", "42", "Tobran");
		}
	
		
		if(Input.GetKeyDown("right")) {
			DoAction("[actionrightstart]", "42", "Tobran");
		}
		
		if(Input.GetKeyUp("right")) {
			DoAction("[actionrightstop]", "42", "Tobran");
		}
		
		if(Input.GetKeyDown("a")) {
			DoAction("[actionleftstart]", "2001", "Heldo");
		}
		
		if(Input.GetKeyUp("a")) {
			DoAction("[actionleftstop]", "2001", "Heldo");
		}
		
		if(Input.GetKeyDown("d")) {
			DoAction("[actionrightstart]", "2001", "Heldo");
		}
		
		if(Input.GetKeyUp("d")) {
			DoAction("[actionrightstop]", "2001", "Heldo");
		}
		
		int tmpCount = 0;
		
		if(webserverUserInteraction) {
			tmpCount = arrPlayers.Count;
		
		
			if(tmpCount>0) {
				bool doDebug = false;
				if(doDebug) {
					print ("-----ActionToWebclients--------------");
				}
				
				for(int n=0;n < tmpCount;n++) {
					
					Runner tmpPlayerObj = (Runner)arrPlayers[n];
					if(tmpPlayerObj.activeObject) {
						string tmpActionToClient = "";
						// Pulls commands until the runner returns an empty string, so each queue
						// is emptied within a single frame.
						do {
							tmpActionToClient = tmpPlayerObj.nextCommandToClient();
							if(!tmpActionToClient.Equals("")) {
								if(doDebug) {
									print ("-"+n+". ("+tmpPlayerObj.deviceId+") "+tmpActionToClient+"  addcommands");
								}
								/* simple bridge here to use source of arrays without bridging */
								webserverObjectScript.AddNewActionToClient(tmpPlayerObj.deviceId, tmpActionToClient);									
							}
						} while(!tmpActionToClient.Equals(""));
						
					}
				}
			}
		}
		
		
		if(this.gameStatus.Equals("game")) {		
			tmpCount = arrPlayers.Count;
			if(tmpCount>0) {
				
				// The ranking runs in three steps, only while the game status is "game". First,
				// active runners get positions 1..k in list order.
				int activePos = 0;
				for(int n=0;n < tmpCount;n++) {
					Runner tmpPlayerObj = (Runner)arrPlayers[n];
					if(tmpPlayerObj.activeObject) {
						tmpPlayerObj.highscorePositionTmp = (activePos+1);
						activePos++;
					} else {
						tmpPlayerObj.highscorePositionTmp = -1;
					}
				}
				
				// Second step: for every active pair where the outer runner has the lower score
				// but the lower position number, the two positions are swapped. For example, A
				// with score 5 at position 1 and B with score 10 at position 2 swap, leaving B at
				// 1 and A at 2.
				for(int n=0;n < tmpCount;n++) {
					Runner tmpPlayerObj = (Runner)arrPlayers[n];
					if(tmpPlayerObj.activeObject) {
						for(int nb=0;nb < tmpCount;nb++) {
							Runner tmpPlayerObjB = (Runner)arrPlayers[nb];
							if(tmpPlayerObjB.activeObject && tmpPlayerObj.score<tmpPlayerObjB.score) {
								int actualPos = tmpPlayerObj.highscorePositionTmp;
								int targetPos = tmpPlayerObjB.highscorePositionTmp;
								
								if(actualPos<targetPos) {
									tmpPlayerObj.highscorePositionTmp = targetPos;
									tmpPlayerObjB.highscorePositionTmp = actualPos;
								}
							}
						}
					}
				}
				
				// Third step: only runners whose rank changed are updated. Reaching rank 1 also
				// shows "NUMBER ONE!" and makes the message follow that runner.
				for(int n=0;n < tmpCount;n++) {
					Runner tmpPlayerObj = (Runner)arrPlayers[n];
					if(tmpPlayerObj.activeObject && !tmpPlayerObj.highscorePositionTmp.Equals(tmpPlayerObj.highscorePosition)) {
						
						if(tmpPlayerObj.highscorePositionTmp==1 && !tmpPlayerObj.highscorePositionTmp.Equals(tmpPlayerObj.highscorePosition)) {
							this.DoGameMessage("highscore", "NUMBER ONE!");
							highscoreObjectScript = tmpPlayerObj;
							
						}
						
						tmpPlayerObj.SetNewHighscorePosition(tmpPlayerObj.highscorePositionTmp);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Limit derived from the count of active god and runner players, using a larger divisor as the
	/// count grows, and never less than 1. For example, 3 gives 1, 20 gives 20/8=2, 30 gives
	/// 30/9=3, 60 gives 60/20=3, 100 gives 100/25=4, and 0 gives 1.
	/// </summary>
	public int getRatioMax() {		
		int countGod = countPlayerTypes("god");
		int countRunner = countPlayerTypes("runner");
		
		int allCount = countGod+countRunner;
		
		int returnValue = allCount/3;
		
		if(allCount>4) {
			returnValue = allCount/5;
		}
		
		if(allCount>7) {
			returnValue = allCount/6;
		}
		
		if(allCount>10) {
			returnValue = allCount/7;
		}
		
		if(allCount>15) {
			returnValue = allCount/8;
		}
		
		if(allCount>25) {
			returnValue = allCount/9;
		}
		
		if(allCount>50) {
			returnValue = allCount/20;
		}
		
		if(allCount>70) {
			returnValue = allCount/25;
		}
		
		if(returnValue==0) {
			returnValue = 1;
		}
		
		return returnValue;
	}
	
	/// <summary>
	/// Counts active runners whose playerRule matches exactly.
	/// </summary>
	public int countPlayerTypes(string playerRule) {
		int count = 0;

		int tmpCount = arrPlayers.Count;
		for(int n=0;n < tmpCount;n++) {				
			Runner tmpPlayerObj = (Runner)arrPlayers[n];
			if(tmpPlayerObj.activeObject && tmpPlayerObj.playerRule.Equals(playerRule)) {
				count++;
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Declares the first active runner in list order that reaches winScore the winner. It then
	/// writes the ticker, queues "[winner]" to that phone and switches to "gameover". The break
	/// stops any second winner in the same pass.
	/// </summary>
	public void checkForScores() {
		if(this.gameStatus.Equals("game")) {
			int tmpCount = arrPlayers.Count;
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];
				
				if(tmpPlayerObj.activeObject) {
					int sDiff = (winScore-1);
					
					if(tmpPlayerObj.score > sDiff && this.gameStatus.Equals("game")) {
						winner = tmpPlayerObj;					
						GameObject ticker = GameObject.Find("ticker");
						tk2dTextMesh tickerScript = ticker.GetComponent<tk2dTextMesh>();
						tickerScript.text = "+++WINNER: "+tmpPlayerObj.deviceNickname+"+++";	
						tickerScript.Commit();
						
						
						tmpPlayerObj.addCommandToClient("[winner]");
						this.SetGameStatus("gameover");
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the first idle object among "sound"+name+"0" to "sound"+name+"9", so up to ten copies
	/// of a sound can overlap. If all ten are playing or missing, nothing plays.
	/// </summary>
	private void PlaySound(string soundName){
		for(int i = 0; i < 10; i++){
			GameObject soundObj = GameObject.Find("sound"+soundName+""+i);
			
			if(soundObj!=null && !soundObj.audio.isPlaying){
				soundObj.audio.Play();
				break;
			}
		}
	}

	/// <summary>
	/// Only during "game": plays the kick sound and adds the "godbringingdownother" event to every
	/// active god.
	/// </summary>
	public void pointsForGods() {
		if(this.gameStatus.Equals("game")) {
			this.PlaySound("Kick");
			int tmpCount = arrPlayers.Count;
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];				
				if(tmpPlayerObj.activeObject) {	
					if(tmpPlayerObj.playerRule.Equals("god")) {
						tmpPlayerObj.addEvent("godbringingdownother");
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns an empty string for an unknown device.
	/// </summary>
	public string GetPlayerName(string deviceId) {
		Runner tmpPlayerObj = getPlayerScriptByDeviceId(deviceId);
		return tmpPlayerObj==null ? "" : tmpPlayerObj.deviceNickname;
	}
	
	public Runner getPlayerScriptByDeviceId(string deviceId) {
		int tmpCount = this.arrPlayers.Count;
		
		if(tmpCount>0) {
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];
				
				if(tmpPlayerObj.deviceId.Equals(deviceId)) {
					return tmpPlayerObj;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Numbers the active runners with the given rule and status 1..k, then swaps numbers pairwise
	/// so that closer runners get lower numbers, and returns the runner numbered index. The
	/// reference runner has distance 0 and so tends to take number 1. If it is not among the
	/// matches, index is lowered by one so the same index still refers to the same rank among the
	/// others.
	/// </summary>
	public Runner getNearestRunnerByIndex(Runner runnerScriptObj, string playerRule, string playerStatus, int index) {
		bool ownIsFound = false;
		
		int tmpCount = this.arrPlayers.Count;
		
		if(tmpCount>0) {
			int bposi = 0;
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];
				
				if(tmpPlayerObj.activeObject && tmpPlayerObj.playerRule.Equals(playerRule) && tmpPlayerObj.playerStatus.Equals(playerStatus)) {
					tmpPlayerObj.nearestPositionTmp = bposi+1;
					bposi++;
					
					if(tmpPlayerObj==runnerScriptObj) {
						ownIsFound = true;
					}
				}
			}
			
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];
				
				if(tmpPlayerObj.playerRule.Equals(playerRule) && tmpPlayerObj.playerStatus.Equals(playerStatus) && tmpPlayerObj.activeObject) {
					for(int nb=0;nb < tmpCount;nb++) {
						Runner tmpPlayerObjB = (Runner)arrPlayers[nb];
												
						if(tmpPlayerObjB.playerRule.Equals(playerRule) && tmpPlayerObjB.activeObject && (Vector3.Distance(tmpPlayerObj.gameObject.transform.position, runnerScriptObj.gameObject.transform.position)>Vector3.Distance(tmpPlayerObjB.gameObject.transform.position, runnerScriptObj.gameObject.transform.position))) {
							int actualPos = tmpPlayerObj.nearestPositionTmp;
							int targetPos = tmpPlayerObjB.nearestPositionTmp;
							
							if(actualPos<targetPos) {
								tmpPlayerObj.nearestPositionTmp = targetPos;
								tmpPlayerObjB.nearestPositionTmp = actualPos;
							}
						}
					}
				}
			}
			
			if(!ownIsFound) {
				index--;
			}
			
			for(int n=0;n < tmpCount;n++) {				
				Runner tmpPlayerObj = (Runner)arrPlayers[n];
				
				if(tmpPlayerObj.playerRule.Equals(playerRule) && tmpPlayerObj.playerStatus.Equals(playerStatus) && tmpPlayerObj.activeObject && tmpPlayerObj.nearestPositionTmp==index) {
					return tmpPlayerObj;
				}
			}
		}
		
		return null;
	}
	
	public float distanceToNextObject(Runner runner, string playerRule) {
		// Index 2 asks for the nearest matching runner other than the caller; -1 means there is
		// none.
		Runner nextRunner = getNearestRunnerByIndex(runner, playerRule, "game", 2);
		
		if(nextRunner!=null && nextRunner.playerStatus.Equals("game")) {
			return Vector3.Distance(nextRunner.transform.position, runner.transform.position);
		}
		
		return -1;
	}
	
	/// <summary>
	/// Zeroes scores, switches to "game" unless still in the intro, sets every active runner to
	/// "death" and resets it, and writes the start text to the ticker.
	/// </summary>
	public void RestartGame() {		
		this.ResetAllClients();
		
		if(!gameStatus.Equals("intro")) {
			SetGameStatus("game");	
		}
		Runner tmpPlayerObj;
		for(int n=0;n < arrPlayers.Count;n++) {
			tmpPlayerObj = (Runner)arrPlayers[n];
			
			if(tmpPlayerObj.activeObject) {
				tmpPlayerObj.SetPlayerStatus("death");
				tmpPlayerObj.ResetPlayer();
			}
			
		}
		
		GameObject ticker = GameObject.Find("ticker");
		tk2dTextMesh tickerScript = ticker.GetComponent<tk2dTextMesh>();
		tickerScript.text = "+++FIGHT!RUN!+++";
		tickerScript.Commit();
	}
	
	public void FixedUpdate () {
		// The first key press of any kind leaves the intro.
		if(gameStatus.Equals("intro")) {
			if(Input.anyKeyDown) {
				SetGameStatus("game");	
			}
		}
		
		if(Input.GetKeyDown("r")) {
			RestartGame();
		}
		
		// ESCAPE CODE			

		if (Input.GetKey(KeyCode.Escape)) {
			Application.Quit();
		}
		
		if(Input.GetKeyDown("w")) {
			Application.OpenURL("http://www.game-site.example/");
		}
		
		
		// DEBUG KEY
		if(Input.GetKeyDown("1")) {
				int tmpCount = arrPlayers.Count;
				for(int n=0;n < tmpCount;n++) {				
					Runner tmpPlayerObj = (Runner)arrPlayers[n];				
					if(tmpPlayerObj.activeObject) {	
						// Debug key: every press of 1 adds 10 to each active score, so ten presses
						// from zero reach the win score of 100.
						tmpPlayerObj.score = tmpPlayerObj.score+10;
					}
				}
			
		}
		
		if(Time.time>gameoverTimeNewStart) {
			if(gameStatus.Equals("gameover")) {
				RestartGame();
			}
		} else {
			// Before the deadline, the difference is negative and is shown as remaining seconds
			// rounded to one decimal. With 12.34 s left: -12.34*10 = -123.4, floored to -124, /10
			// = -12.4, displayed as 12.4.
			if(gameStatus.Equals("gameover")) {
				float newCounter = Time.time-gameoverTimeNewStart;			
				
				GameObject starting = GameObject.Find("startingup");
				tk2dTextMesh startingScripts = starting.GetComponent<tk2dTextMesh>();
				
				newCounter = Mathf.Floor(newCounter*10)/10;
				
				startingScripts.text = "[R]E-\nSTART\nIN\n"+(-newCounter)+"\nSECS";	
				startingScripts.Commit();
			}
		}
		
		if(gameStatus.Equals("game")) {  
			this.checkForScores();
		}
		
		Runner tmpP;
		if(this.arrPlayers.Count>0) {
			for(int n=0;n<this.arrPlayers.Count;n++) {
				tmpP = (Runner)this.arrPlayers[n];
				// Each sound flag is cleared as it is consumed, so each event plays exactly one
				// sound.
				if(tmpP.flagSoundFall) {
					tmpP.flagSoundFall = false;
					this.PlaySound("No");
				}
				
				if(tmpP.becameGod) {
					tmpP.becameGod = false;
					this.PlaySound("Yeah");
				}
				
				// A runner that was deactivated and is active again, or that got a new name, gets
				// the coming-in marker.
				if(tmpP.activeObject && tmpP.wasDeactivated) {
					tmpP.wasDeactivated = false;
					this.SetNewComingIn(tmpP);
				}
				
				if(tmpP.flagNewName) {
					tmpP.flagNewName = false;
					this.SetNewComingIn(tmpP);
				}
			}
		}
		
		if(cominginSpot==null) {
			cominginSpot = GameObject.Find("comingin");
		}
		
		if(cominginSpot!=null) {
			if(comingin==null) {
				// With nobody marked, the marker is parked at (-50,-50,0) off the field.
				cominginSpot.transform.position = new Vector3(-50,-50,0);
			}
			if(comingin!=null) {
				// Moves the marker by its offset to the runner, then 5 units toward the camera on
				// z.
				cominginSpot.transform.Translate(comingin.transform.position-cominginSpot.transform.position);
				cominginSpot.transform.Translate(new Vector3(0,0,-5));
			}
		}
		
		if(Time.time>comingInTime) {
			this.comingin = null;
		}		
		
		if(gameStatus.Equals("gameover")) {
			if(spot==null) {
				spot = GameObject.Find("spot");
			}
			
			if(spot!=null) {
				// During gameover, the spot light follows the winner 20 units nearer on z and the
				// "won" sound is restarted whenever it stops.
				spot.transform.Translate(winner.transform.position-spot.transform.position);	
				spot.transform.Translate(new Vector3(0,0,-20));
			}
			
		
			
			if(won==null) {
				won = GameObject.Find("won");
			}
			
			if(won!=null && won.audio && !won.audio.isPlaying) {
				won.audio.Play();
			}

		} else {
			if(spot==null) {
				spot = GameObject.Find("spot");
			}
			
			if(spot!=null) {
				spot.transform.position = new Vector3(-50,-50,0);
			}
		}
		
		
		// Maps each rank to its index in the player list, using the ranks last computed in Update.
		// Ranks start at 1, so slot 0 stays -1 and the board lists ranks 1 to 14 as lines of score
		// and short nickname.
		int[] highscores = new int[500];
		for(int n=0;n < highscores.Length;n++) {
			highscores[n]=-1;
		}
		
		if(this.arrPlayers.Count>0) {
			for(int n=0;n<this.arrPlayers.Count;n++) {
				Runner tmpPla = (Runner)this.arrPlayers[n];
				if(tmpPla.highscorePositionTmp!=-1) {
					highscores[tmpPla.highscorePositionTmp] = n;
				}
			}
		}
		
		string head10 = "";
		for(int n=0;n < 15;n++) {
			int indexIs = highscores[n];
			
			if(indexIs==-1) {
				if(n>15) {
					break;
				}
			} else {
				Runner tmpPla = (Runner)this.arrPlayers[indexIs];
			
				head10 += "\n "+tmpPla.score+" "+tmpPla.getNickNameShort();
			}
		}
		
		if(highscoreScriptBest10!=null) {
			highscoreScriptBest10.text = ""+head10;				
			highscoreScriptBest10.Commit();
		}
	}
	
	// Routes "{deviceId} action" to that phone's reply queue.
	public void GameLogicToClient(string clientandaction) {
		// Splits the string at the first "} ". For example, "{42} [winner]" gives the id "42" (the
		// text between the braces) and the action "[winner]".
		int posFinish = clientandaction.IndexOf("} ");
		webserverObjectScript.AddNewActionToClient(clientandaction.Substring(1, posFinish-1), clientandaction.Substring(posFinish+2));
	}
}
