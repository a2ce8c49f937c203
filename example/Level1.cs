// The engine's part of the game, done in code because the engine and its scene files are not here:
// Build makes the scene "level1" with what the scripts look up and what their inspector fields point
// at (the art is blank: objects, text meshes and sprite names only), and Main loads it and runs the
// frames until Escape. Keys are typed one per line: left, right, a, d, r, 1, w, escape.
using UnityEngine;

public static class Level1
{
	public static void Main()
	{
		Engine.RegisterLevel("level1", Build);
		Application.LoadLevel("level1");
		Engine.Run();
	}

	public static void Build()
	{
		GameObject runnerPrefab = RunnerPrefab();

		GameObject gameLogicObject = Put("GameLogic", 0, 0);
		GameLogic gameLogic = gameLogicObject.AddComponent<GameLogic>();
		gameLogic.playerRacePrefab = runnerPrefab.transform;
		gameLogic.webserverObject = Put("Webserver", 0, 0, gameLogicObject);
		gameLogic.webserverObject.AddComponent<Webserver>();
		gameLogic.guiReadMeSmall = Text("readmeSmall", 0, -30);
		gameLogic.guiReadMeBig = Text("readmeBig", 30, 0);
		gameLogic.gameMessage = Text("gameMessage", 0, 0);
		gameLogic.highscoreGameObject = Text("highscore", -30, 20);
		Text("ticker", 0, 30);
		Text("startingup", 0, 10);
		Put("intro", 0, 0);
		Put("comingin", -50, -50);
		Put("spot", -50, -50);
		Put("won", 0, 0).AddComponent<AudioSource>().length = 3f;
		foreach (string sound in new[] { "Kick", "No", "Yeah" }) {
			for (int voice = 0; voice < 3; voice++) {
				Put("sound" + sound + voice, 0, 0).AddComponent<AudioSource>();
			}
		}

		Put("PlayerSpawnPoint", 0, -22);
		Put("PlayerGodLeft", -10, 0);
		Put("PlayerGodRight", 10, 0);
		Put("Scene", 0, 0);

		// The level's triggers, one for each name a runner reacts to.
		Area("Heaven", 0, 24, 40, 2);
		Area("DeathArea", -12, 5, 3, 3);
		Area("Hit", 12, 5, 2, 2);
		Area("Extra", -12, -8, 2, 2);
		Area("ExtraShoot", 12, -8, 2, 2);
		Area("ShowBag", -6, 12, 2, 2);
		Area("Turn", 6, 12, 3, 3);
		Area("Up", 6, -2, 3, 6);
		GameObject ball = Area("Ball", -6, -2, 1, 1);
		ball.AddComponent<Ball>().visualObject = Put("ballvisual", 0, 0, ball);

		for (int bot = 1; bot <= 2; bot++) {
			Runner botRunner = ((GameObject)Object.Instantiate(runnerPrefab, new Vector3(bot * 4 - 6, -22, 0), Quaternion.identity)).GetComponent<Runner>();
			botRunner.isBot = true;
			botRunner.deviceId = "bot" + bot;
			botRunner.deviceNickname = "BOT" + bot;
		}

		// The playfield's centre and size give the runners' bounds.
		GameObject playfield = Put("Playfield", 0, 0);
		playfield.transform.localScale = new Vector3(40, 50, 1);
		playfield.AddComponent<LevelMenu>();
		Put("LevelMenuScene", 0, 0).AddComponent<LevelMenuScene>();
	}

	private static GameObject RunnerPrefab()
	{
		GameObject prefab = Put("Runner", 0, 0);
		prefab.AddComponent<Collider>();
		Runner runner = prefab.AddComponent<Runner>();
		runner.displayVisualObject = Put("runnervisual", 0, 0, prefab);
		runner.displayRunnerObject = Put("runnersprite", 0, 0, prefab);
		runner.displayRunnerObject.AddComponent<tk2dSprite>().spriteNames = new[] {
			"walkcycle0", "walkcycle1", "walkcycle2", "walkcycle3",
			"fallingcycle0", "fallingcycle1", "fallingcycle2", "fallingcycle3", "fallingcycle4",
			"topcycle0", "topcycle1", "topcycle2", "topcycle3" };
		runner.displayNameObject = Text("runnername", 0, -0.3f, prefab);
		runner.displayNameTopObject = Put("runnernametop", 0, 2, prefab);
		runner.infoObject = Put("runnerinfo", 0, 1, prefab);
		runner.infoMessage = Text("runnermessage", 0, 1.5f, prefab);
		runner.infoPoints = Text("runnerpoints", 0, 2.5f, prefab);
		runner.infoShootInfos = Put("runnershootinfos", 1, 1, prefab);
		runner.infoShootInfos.AddComponent<tk2dSprite>();
		runner.infoHighscoreObject = Text("runnerhighscore", 0, 3.5f, prefab);
		runner.gameobjectCrash = Put("runnercrash", 0, 0, prefab);
		runner.gameobjectCrash.AddComponent<tk2dAnimatedSprite>();

		runner.extraPrefabShoot = Put("Shoot", 0, 0);
		runner.extraPrefabShoot.AddComponent<Shoot>();
		runner.boxShowBagExtra = Put("BagExtra", 0, 0);
		Engine.MakePrefab(runner.extraPrefabShoot);
		Engine.MakePrefab(runner.boxShowBagExtra);
		Engine.MakePrefab(prefab);
		return prefab;
	}

	// An object at (x, y), or that far from its parent.
	public static GameObject Put(string name, float x, float y, GameObject parent = null)
	{
		GameObject gameObject = new GameObject(name);
		if (parent != null) {
			gameObject.transform.parent = parent.transform;
		}
		gameObject.transform.localPosition = new Vector3(x, y, 0);
		return gameObject;
	}

	private static GameObject Text(string name, float x, float y, GameObject parent = null)
	{
		GameObject gameObject = Put(name, x, y, parent);
		gameObject.AddComponent<tk2dTextMesh>();
		return gameObject;
	}

	private static GameObject Area(string name, float x, float y, float width, float height)
	{
		GameObject gameObject = Put(name, x, y);
		gameObject.transform.localScale = new Vector3(width, height, 1);
		gameObject.AddComponent<Collider>();
		return gameObject;
	}
}
