/*
 * Checks start-up, the web server and the commands that phones and keys send into the level1
 * scene. Phone commands travel as real HTTP requests through Play.Http, where the query
 * action=abc_command makes or steers the runner whose device id is the client address, an
 * underscore and abc. Key presses go through Play.Key, which steps one frame after each press.
 * Replies are split at the blank line that ends the headers.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Starting the game, its web pages and the commands that reach it from phones and the keyboard.
public class StartTests
{
	/// <summary>
	/// The body is everything after the first blank line; a reply without one gives an IndexOf of
	/// -1, so the substring starts at index 3.
	/// </summary>
	private static string Body(string reply)
	{
		return reply.Substring(reply.IndexOf("\r\n\r\n") + 4);
	}

	[Fact]
	public void StartUpShowsTheAddressAndStaysInTheIntroUntilAKey()
	{
		Play.Level1();

		Assert.Equal("PLAY>  WLAN:local > BROWSER: http://127.0.0.1:9999", Play.Shown("readmeSmall"));
		Assert.Contains("HOW TO START:", Play.Shown("readmeBig"));
		Assert.Contains("[127.0.0.1:9999]", Play.Output.ToString());
		Assert.Equal("Starting up now ...", Play.Shown("gameMessage"));
		Assert.StartsWith("HTTP/1.0 200", Play.Http(""));
		// The intro survives a second, 50 frames, without a key and is gone one frame after a key
		// press.
		Play.Seconds(1);
		Assert.NotNull(GameObject.Find("intro"));

		Play.Key("x");

		Assert.Null(GameObject.Find("intro"));
	}

	[Fact]
	public void WebServerServesFilesFromHtdocsAndIndexForAnythingElse()
	{
		Play.Level1();
		string htdocs = Application.dataPath + "/Resources/htdocs/";

		string page = Play.Http("");
		Assert.Contains("Content-Type: text/html", page);
		Assert.DoesNotContain("Content-Length", page);
		Assert.Contains("var server = \"http://127.0.0.1:9999/\";", page);
		Assert.Contains("if (false) {", page);
		// A missing file and a path that climbs out of htdocs both get the index page's body.
		Assert.Equal(Body(page), Body(Play.Http("missing.html")));
		Assert.Equal(Body(page), Body(Play.Http("../../Game.dll")));

		string icon = Play.Http("favicon.png");
		byte[] iconFile = File.ReadAllBytes(htdocs + "favicon.png");
		Assert.Contains("Content-Type: image/png\r\nContent-Length: " + iconFile.Length + "\r\n", icon);
		// The bytes survive the round trip because Play.Http reads each byte as one char.
		Assert.Equal(iconFile, System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(Body(icon)));
		// Served files are closed again.
		File.Open(htdocs + "favicon.png", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		File.Open(htdocs + "index.html", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

		File.WriteAllText(htdocs + "style.css", "body { color: red; }");
		// A file written while the game runs is served too, with no header after its Content-Type.
		Assert.Contains("Content-Type: text/css\r\n\r\nbody { color: red; }", Play.Http("style.css"));
		File.Delete(htdocs + "style.css");
	}

	[Fact]
	public void PhoneCommandsMakeAndSteerTheirOwnRunner()
	{
		Play.Level1();
		Play.Http("?action=abc_actionleftstart");
		Play.Frames(1);
		Runner runner = Play.Logic.CheckForDeviceId("127.0.0.1_abc", "");
		// The first command makes a runner at (0, -22), named NR.2.
		Assert.Equal(new Vector3(0, -22, 0), runner.transform.position);
		Assert.Contains("runnername: NR.2", Play.Output.ToString());

		Play.Frames(10);
		// Moving left for ten frames reaches -2.5, 0.25 per frame.
		Assert.Equal(-2.5f, runner.transform.position.x, 3);
		Play.Http("?action=abc_actionleftstop");
		Play.Http("?action=abc_actionrightstart");
		Play.Frames(2);
		Play.Http("?action=abc_actionrightstop");
		Play.Frames(2);
		Assert.Equal(-2.25f, runner.transform.position.x, 3);
		Play.Http("?action=abc_actionleft");
		Play.Frames(1);
		// A command without start or stop reuses the runner, so no NR.3 appears.
		Assert.DoesNotContain("runnername: NR.3", Play.Output.ToString());

		Play.Http("?action=abc_setname%3AJoe");
		Play.Http("?action=abc_setcolor%3A51%2C102%2C255");
		Play.Frames(1);
		Assert.Equal("JOE 0", Play.Shown("runnername"));
		Color color = runner.displayRunnerObject.GetComponent<tk2dSprite>().color;
		// The colour 51,102,255 is sent URL-encoded and ends up as 0.2, 0.4 and 1, each value
		// divided by 255.
		Assert.Equal(new[] { 0.2f, 0.4f, 1f }, new[] { color.r, color.g, color.b });
		Play.Logic.InputServiceToGameLogicDoActionWebserver("/[setname:Ann Marie Louise Smith]/127.0.0.1_abc/");
		// The long name loses its spaces and is cut to its first 12 characters plus a dot.
		Assert.Equal("AnnMarieLoui.", runner.deviceNickname);

		Play.Http("?action=abc_destroy");
		Play.Frames(1);
		Assert.Null(Play.Logic.CheckForDeviceId("127.0.0.1_abc", ""));
		Assert.True(runner.displayNameObject == null);
		Assert.False(runner.activeObject);
		Play.Frames(5);
		Assert.DoesNotContain("Exception", Play.Output.ToString());
	}

	[Fact]
	public void ServicePageRepliesWhatWasQueuedForThatPhone()
	{
		Play.Level1(userInteraction: true);
		Play.Http("?action=abc_actionleftstop");
		Play.Frames(2);
		Runner runner = Play.Logic.CheckForDeviceId("127.0.0.1_abc", "");

		runner.transform.position = GameObject.Find("Hit").transform.position;
		Play.Frames(1);

		// With user interaction on, the service page returns the phone's queued commands, each
		// followed by a bar; a second request finds the queue empty.
		Assert.EndsWith("\r\n\r\n[WelcomeToTheGame]|[playsoundbeep]|[death]|", Play.Http("index.service.html?action=abc_pingme"));
		Assert.EndsWith("\r\n\r\n", Play.Http("index.service.html?action=abc_pingme"));
	}

	[Fact]
	public void ServicePageSaysNothingWithUserInteractionOff()
	{
		Play.Level1();
		Play.Http("?action=abc_actionleftstop");
		Play.Frames(2);

		// With user interaction off, the reply is empty, headers included.
		Assert.Equal("", Play.Http("index.service.html?action=abc_pingme"));
	}

	[Fact]
	public void KeyboardDrivesTheTestPlayersAndTheRound()
	{
		Play.Level1();
		Play.Key("left");
		Runner left = Play.Logic.CheckForDeviceId("42", "");
		// The left key makes a test player with device id 42, named PLAYERLEFT.
		Assert.Equal("PLAYERLEFT", left.deviceNickname);
		Play.Frames(4);
		Assert.Equal(-0.25f, left.transform.position.x, 3);

		Play.Key("right");
		Play.Frames(4);
		Assert.Equal(0f, left.transform.position.x, 3);
		Play.Key("a");
		Assert.NotNull(Play.Logic.CheckForDeviceId("2001", ""));

		// The key 1 gives 10 points, and r resets the score to 0 and kills the player.
		Play.Key("1");
		Assert.Equal(10, left.score);
		Play.Key("r");
		Assert.Equal(0, left.score);
		Assert.Equal("death", left.playerStatus);

		Play.Key("w");
		Assert.Contains("OpenURL: http://www.game-site.example/", Play.Output.ToString());
		Play.Key("escape");
		Assert.True(Engine.quit);
	}
}
