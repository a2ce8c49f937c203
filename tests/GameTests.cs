/*
 * Drives the level1 scene through Play and checks the race's rules by reading runner fields,
 * object positions and the console text that Play collects. Most tests start from a fresh level
 * and remove both bots so that only joined runners count. They place runners by setting their
 * transforms and then advance the clock with Play.Frames or Play.Seconds, which turns seconds into
 * 0.02-second frames. Expected positions and scales are per-frame rates times a frame count, so a
 * changed speed in the game changes these numbers.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The race itself in the example's scene: runners, triggers, ranking, winning, sounds and look-ups.
public class GameTests
{
	/// <summary>
	/// The object is looked up by name on each call, so the position reflects the latest frame;
	/// GameObject.Find returns null for a missing or destroyed object, and reading its transform
	/// then throws instead of returning a position.
	/// </summary>
	private static Vector3 At(string objectName)
	{
		return GameObject.Find(objectName).transform.position;
	}

	[Fact]
	public void RunnersRunUpAndSpeedUpNearAnother()
	{
		Play.Level1();
		Play.RemoveBots();
		Runner runner = Play.Join("p", 0, -20);
		// The baseline is taken after one frame, so the next five frames measure steady movement
		// only: 1.5 over 5 frames is 0.3 per frame.
		Play.Frames(1);
		float y = runner.transform.position.y;
		Play.Frames(5);
		Assert.Equal(y + 1.5f, runner.transform.position.y, 3);

		// A second runner 3 units to the side at the same height doubles the climb to 3 over 5
		// frames, 0.6 per frame.
		Play.Join("q", 3, runner.transform.position.y);
		Play.Frames(1);
		y = runner.transform.position.y;
		Play.Frames(5);
		Assert.Equal(y + 3f, runner.transform.position.y, 3);
	}

	[Fact]
	public void RunnersAndGodsMoveSidewaysWithinTheirBounds()
	{
		Play.Level1();
		Play.RemoveBots();
		Runner runner = Play.Join("p", -19.6f, -20);
		Runner god = Play.Join("g", -9.2f, 0);
		god.playerRule = "god";
		Play.Logic.DoAction("[actionleftstart]", "p", "");
		Play.Logic.DoAction("[actionleftstart]", "g", "");

		// After one frame the runner has moved 0.25 left and the god 0.5, so the god moves
		// sideways twice as fast.
		Play.Frames(1);
		Assert.Equal(-19.85f, runner.transform.position.x, 3);
		Assert.Equal(-9.7f, god.transform.position.x, 3);
		// A second step would reach -20.1 and -10.2, but the positions stop at -20 for the runner
		// and -10 for the god.
		Play.Frames(1);
		Assert.Equal(-20f, runner.transform.position.x, 3);
		Assert.Equal(-10f, god.transform.position.x, 3);
	}

	[Fact]
	public void AGodGrowsNearAnotherGod()
	{
		Play.Level1();
		Play.RemoveBots();
		Runner god = Play.Join("g", -8, 0);
		god.playerRule = "god";
		// Alone, the god has a scale of 2.5 by 1.5; a second god 4 units away makes it 3.5 by 2
		// two frames later.
		Play.Frames(2);
		Assert.Equal(new Vector3(2.5f, 1.5f, 1), god.transform.localScale);

		Play.Join("h", -4, 0).playerRule = "god";
		Play.Frames(2);

		Assert.Equal(new Vector3(3.5f, 2f, 1), god.transform.localScale);
	}

	[Fact]
	public void DeathSlideAndLittleDeathEndBackInTheGame()
	{
		Play.Level1();
		Play.RemoveBots();
		Runner dead = Play.Join("dead", -18, 0);
		Runner little = Play.Join("little", 18, 0);
		Runner sliding = Play.Join("sliding", 0, 0);
		Play.Frames(1);
		dead.SetPlayerStatus("death");
		little.SetPlayerStatus("littledeath");
		// Placing a runner on the object named Turn is what sets its status to oilrotating.
		sliding.transform.position = At("Turn");

		Play.Frames(2);
		// Heights are measured from 0.3, where the first frame's climb left the runners: in two
		// frames the dead runner falls 0.76 and the little-dead one 0.18.
		Assert.Equal(0.3f - 0.76f, dead.transform.position.y, 3);
		Assert.Equal("littledeathprocess", little.playerStatus);
		Assert.Equal(0.3f - 0.18f, little.transform.position.y, 3);
		Assert.Equal("oilrotating", sliding.playerStatus);
		Assert.Equal(12f + 0.3f - 0.03f, sliding.transform.position.y, 3);

		// Half a second is 25 frames, which ends the slide but not little death; full death
		// outlasts little death and then returns the runner named runner below y -20.
		Play.Seconds(0.5f);
		Assert.Equal("game", sliding.playerStatus);
		Assert.Equal("littledeathprocess", little.playerStatus);
		Play.Seconds(0.55f);
		Assert.Equal("game", little.playerStatus);
		Assert.Equal("death", dead.playerStatus);
		Play.Frames(15);
		Assert.Equal("game", dead.playerStatus);
		Assert.Equal("runner", dead.name);
		Assert.True(dead.transform.position.y < -20);
	}

	[Fact]
	public void BotsSteerThemselves()
	{
		Play.Level1();
		Runner bot = Play.Logic.CheckForDeviceId("bot1", "");

		bool steered = false;
		// The bot is put back on the same spot before every frame, so the loop ends at the first
		// frame in which the bot changes its own x, within 500 frames.
		for (int frame = 0; frame < 500 && !steered; frame++) {
			bot.transform.position = new Vector3(-15, -24, 0);
			Play.Frames(1);
			steered = bot.transform.position.x != -15;
		}

		Assert.True(steered);
	}

	[Fact]
	public void BotGodsChaseTheNearestRunner()
	{
		Play.Level1();
		Runner botRunner = Play.Logic.CheckForDeviceId("bot1", "");
		// Only bot1 is removed, so bot2 as a god starting at x 0 must come within 0.2 of the
		// target's x of 9 in 80 frames.
		botRunner.activeObject = false;
		botRunner.gameObject.SetActiveRecursively(false);
		Runner botGod = Play.Logic.CheckForDeviceId("bot2", "");
		botGod.playerRule = "god";
		botGod.transform.position = new Vector3(0, 10, 0);
		Play.Join("target", 9, -5);

		Play.Frames(80);

		Assert.InRange(botGod.transform.position.x, 8.8f, 9.2f);
	}

	[Fact]
	public void AnIdlePlayerIsDeactivatedAndItsNextCommandBringsItBack()
	{
		Play.Level1();
		Runner idle = Play.Join("idle", -15, -20);
		Runner pinging = Play.Join("pinging", 15, -20);
		idle.score = 7;
		// Both runners idle for 20 seconds, then only pinging sends a command; 10.1 seconds later
		// only idle has been deactivated.
		Play.Seconds(20);
		Play.Logic.DoAction("[pingme]", "pinging", "");

		Play.Seconds(10.1f);
		Assert.False(idle.activeObject);
		Assert.True(pinging.activeObject);

		// Any command brings the player back, with its score of 7 reset to 0 and its position at
		// PlayerSpawnPoint.
		Play.Logic.DoAction("[actionleftstop]", "idle", "");
		Assert.True(idle.activeObject);
		Assert.Equal(0, idle.score);
		Assert.Equal(At("PlayerSpawnPoint"), idle.transform.position);
	}

	[Fact]
	public void HeavenMakesAGodAndKnocksTheNearestGodDownOverTheRatio()
	{
		Play.Level1();
		Play.RemoveBots();
		// A runner placed at y 23 becomes a god within two frames, with a score of 3, the name
		// DeathArea_God and the soundYeah0 sound.
		Runner first = Play.Join("first", 0, 23);
		Play.Frames(2);
		Assert.Equal("god", first.playerRule);
		Assert.Equal(3, first.score);
		Assert.Equal("DeathArea_God", first.name);
		Assert.Contains("soundYeah0: plays", Play.Output.ToString());

		// A second runner at that height takes over the god role, and one frame later the first
		// god is a dead runner.
		Runner second = Play.Join("second", 5, 23);
		Play.Frames(1);

		Assert.Equal("god", second.playerRule);
		Assert.Equal("runner", first.playerRule);
		Assert.Equal("death", first.playerStatus);
	}

	[Fact]
	public void DeathAreasKillRunnersAndScoreTheirOwners()
	{
		Play.Level1();
		Play.RemoveBots();
		Play.Key("x");
		Runner god = Play.Join("god", 0, 23);
		Runner victim = Play.Join("victim", -5, 0);
		Runner next = Play.Join("next", 5, 0);
		Runner plain = Play.Join("plain", 15, 0);
		Play.Frames(1);
		// The victim is moved onto the god and plain onto DeathArea; both die, and the god's score
		// reaches 8.
		victim.transform.position = god.transform.position;
		plain.transform.position = At("DeathArea");
		Play.Frames(1);
		Assert.Equal("death", victim.playerStatus);
		Assert.Equal("death", plain.playerStatus);
		Assert.Equal(8, god.score);
		Assert.Contains("soundKick0: plays", Play.Output.ToString());

		Play.Frames(10);
		// A runner moved onto the dead victim's position dies too, and the victim, not the god,
		// scores 1.
		next.transform.position = victim.transform.position;
		Play.Frames(1);
		Assert.Equal("death", next.playerStatus);
		Assert.Equal(1, victim.score);

		// Ten events take the score from 1 to 10, not 11, and runnermessage shows TOO.
		for (int i = 0; i < 10; i++) {
			victim.addEvent("pointtakensomeonewithyou");
		}
		Assert.Equal(10, victim.score);
		Assert.Equal("TOO", Play.Shown("runnermessage"));
	}

	[Fact]
	public void HitsAndExtrasScoreAndDisappear()
	{
		Play.Level1(userInteraction: true);
		Runner hit = Play.Join("hit", -15, -20);
		Runner extra = Play.Join("extra", 15, -20);
		Play.Frames(1);
		hit.transform.position = At("Hit");
		extra.transform.position = At("Extra");
		Play.Frames(1);

		// Hit gives 1 point and kills, Extra gives 5, and both objects are gone after one frame.
		Assert.Equal(1, hit.score);
		Assert.Equal("death", hit.playerStatus);
		Assert.Null(GameObject.Find("Hit"));
		Assert.Equal(5, extra.score);
		Assert.Null(GameObject.Find("Extra"));
	}

	[Fact]
	public void AnExtraShootLetsTheRunnerFireOneShot()
	{
		Play.Level1();
		Runner runner = Play.Join("shooter", 15, -20);
		Play.Frames(1);
		runner.transform.position = At("ExtraShoot");
		Play.Frames(1);
		Assert.Equal(5, runner.score);
		Assert.Null(GameObject.Find("ExtraShoot"));

		// Two shoot requests log only one StartShoot, so the extra is good for a single shot.
		Play.Logic.DoAction("[actionshootstart]", "shooter", "");
		Play.Logic.DoAction("[actionshootstart]", "shooter", "");
		GameObject shot = GameObject.Find("Shoot(Clone)");
		Vector3 start = shot.transform.position;
		Play.Frames(5);

		// The shot covers 2 units in 5 frames, 0.4 per frame.
		Assert.Equal(2f, Vector3.Distance(shot.transform.position, start), 3);
		Assert.Single(Regex.Matches(Play.Output.ToString(), "StartShoot").Cast<Match>());
	}

	[Fact]
	public void ShowBagShowsTheBagExtraOnce()
	{
		Play.Level1();
		Runner runner = Play.Join("bag", 15, -20);
		Play.Frames(1);
		// The runner enters ShowBag twice and steps off between visits, yet only one
		// BagExtra(Clone) ends up under Scene, 10.3 above ShowBag.
		for (int visit = 0; visit < 2; visit++) {
			runner.transform.position = At("ShowBag");
			Play.Frames(1);
			runner.transform.position = new Vector3(15, -20, 0);
			Play.Frames(1);
		}

		Transform[] shown = GameObject.Find("Scene").transform.Cast<Transform>().ToArray();
		Assert.Single(shown);
		Assert.Equal("BagExtra(Clone)", shown[0].gameObject.name);
		Assert.Equal(At("ShowBag").y + 10.3f, shown[0].position.y, 3);
	}

	[Fact]
	public void PushZonesPushRunnersInTheGame()
	{
		Play.Level1();
		Runner runner = Play.Join("pushed", 6, -4);
		Play.Frames(2);
		float y = runner.transform.position.y;

		Play.Frames(4);

		// At (6, -4) the runner climbs 2 in 4 frames, 0.5 per frame, against 0.3 on open ground in
		// the first test.
		Assert.Equal(y + 2f, runner.transform.position.y, 3);
	}

	[Fact]
	public void ARunnerTouchingABallKicksIt()
	{
		Play.Level1();
		Ball ball = GameObject.Find("Ball").GetComponent<Ball>();
		Runner runner = Play.Join("kicker", 15, -20);
		Play.Frames(1);

		runner.transform.position = At("Ball");
		Play.Frames(3);

		// Three frames on the ball count two hits and leave the ball at y -1.
		Assert.Equal(2, ball.GetHits());
		Assert.Equal(-1f, At("Ball").y, 3);
	}

	[Fact]
	public void TheTopListRanksScoresAndFollowsANewNumberOne()
	{
		Play.Level1();
		Play.RemoveBots();
		Play.Key("x");
		Runner anna = Play.Join("anna", -15, -20);
		Runner bert = Play.Join("bert", 15, -20);
		Play.Logic.DoAction("[setname:ANNA]", "anna", "");
		Play.Logic.DoAction("[setname:BERT]", "bert", "");
		Play.Frames(2);
		bert.score = 5;

		Play.Frames(3);
		// The list prints the highest score first with upper-case names; gameMessage then shows
		// NUMBER ONE! 2 units right of bert and hides after 3.1 seconds.
		Assert.Contains("highscore: \n 5 BERT\n 0 ANNA\n", Play.Output.ToString());
		Assert.Equal("NUMBER ONE!", Play.Shown("gameMessage"));
		Assert.Equal(bert.transform.position.x + 2, At("gameMessage").x, 3);
		Assert.True(GameObject.Find("gameMessage").renderer.enabled);

		Play.Seconds(3.1f);
		Assert.False(GameObject.Find("gameMessage").renderer.enabled);

		Play.Logic.DoAction("[destroy]", "bert", "");
		Play.Frames(2);
		string output = Play.Output.ToString();
		// Only the last printed list is checked, and after bert is destroyed it begins with ANNA.
		Assert.StartsWith("highscore: \n " + anna.score + " ANNA\n", output.Substring(output.LastIndexOf("highscore: ")));
	}

	[Fact]
	public void AHundredPointsWinAndANewRoundFollows()
	{
		Play.Level1();
		Play.Key("x");
		Runner winner = Play.Join("win", 15, -20);
		Play.Logic.DoAction("[setname:CHAMP]", "win", "");
		Play.Frames(1);
		winner.score = 100;

		Play.Frames(2);
		Assert.Equal("+++WINNER: CHAMP+++", Play.Shown("ticker"));
		// nextCommandToClient is called ten times because the win command only has to appear
		// somewhere among the next ten queued commands.
		Assert.Contains("[winner]", Enumerable.Range(0, 10).Select(i => winner.nextCommandToClient()));
		// The spot marker moves to the winner's x at z -20.
		Assert.Equal(winner.transform.position.x, At("spot").x, 3);
		Assert.Equal(-20f, At("spot").z, 3);
		Assert.Contains("won: plays", Play.Output.ToString());
		Play.Frames(10);
		Assert.Contains("startingup: [R]E-\nSTART\nIN\n19.9\nSECS", Play.Output.ToString());

		// After 20 seconds the new round resets the score to 0 and the ticker.
		Play.Seconds(20);
		Assert.Equal(0, winner.score);
		Assert.Equal("+++FIGHT!RUN!+++", Play.Shown("ticker"));
	}

	[Fact]
	public void SoundsTakeTheFirstIdleVoiceAndAreDroppedWhenAllAreBusy()
	{
		Play.Level1();
		Play.RemoveBots();
		Runner[] runners = Enumerable.Range(0, 4).Select(i => Play.Join("r" + i, i * 10 - 15, 0)).ToArray();
		Play.Frames(1);

		foreach (Runner runner in runners) {
			runner.SetPlayerStatus("death");
		}
		Play.Frames(1);
		// Four deaths in one frame produce only three soundNo plays, so the fourth finds no idle
		// voice and is dropped; the dot in the pattern matches any voice number.
		Assert.Equal(3, Regex.Matches(Play.Output.ToString(), "soundNo.: plays").Count);
		Play.Seconds(1.1f);
		runners[0].SetPlayerStatus("death");
		Play.Frames(1);

		// After 1.1 seconds voice 0 is idle again and takes the next death, giving its second
		// play.
		Assert.Equal(2, Regex.Matches(Play.Output.ToString(), "soundNo0: plays").Count);
	}

	[Fact]
	public void NewAndRenamedRunnersAreMarkedForFiveSeconds()
	{
		Play.Level1();
		Runner runner = Play.Join("new", 15, -20);
		Play.Frames(1);
		// The comingin marker sits at the new runner's x and z -5, is parked at (-50, -50, 0)
		// after 5.1 seconds, and a rename brings it back.
		Assert.Equal(15f, At("comingin").x, 3);
		Assert.Equal(-5f, At("comingin").z, 3);

		Play.Seconds(5.1f);
		Assert.Equal(new Vector3(-50, -50, 0), At("comingin"));
		Play.Logic.DoAction("[setname:RENAMED]", "new", "");
		Play.Frames(1);

		Assert.Equal(runner.transform.position.x, At("comingin").x, 3);
	}

	[Fact]
	public void AdminOverlayShowsTheAddressesUntilToggledAgain()
	{
		Play.Level1();
		Play.Logic.ToggleAdmin();
		Play.Frames(1);
		// The admin overlay adds the addresses and both ports, 9999 and 9000, to the GUI text; a
		// second toggle leaves the GUI text empty.
		Assert.EndsWith("GUI:\nActual IP:127.0.0.1\nWeb: http://127.0.0.1:9999\nIP's:\nWebserversocket: 9999\nServerWebsocket: 9000\n", Play.Output.ToString());

		Play.Logic.ToggleAdmin();
		Play.Frames(1);

		Assert.EndsWith("GUI:\n\n", Play.Output.ToString());
	}

	[Fact]
	public void AServerUrlReplacesTheAddressOnTheSmallReadme()
	{
		Play.Level1();

		Play.Logic.setServerURL("race.example");

		// The given name replaces the address and port in readmeSmall.
		Assert.Equal("PLAY>  WLAN:local > BROWSER: http://race.example", Play.Shown("readmeSmall"));
	}

	[Fact]
	public void RunnersAreFoundByTheirDeviceId()
	{
		Play.Level1();
		Runner bot = Play.Logic.CheckForDeviceId("bot1", "");

		// Bot names are their device ids in upper case; an unknown id gives null.
		Assert.Equal("bot1", bot.deviceId);
		Assert.Same(bot, Play.Logic.getPlayerScriptByDeviceId("bot1"));
		Assert.Equal("BOT1", Play.Logic.GetPlayerName("bot1"));
		Assert.Null(Play.Logic.getPlayerScriptByDeviceId("nobody"));
	}

	[Fact]
	public void DestroyingTheWebServerStopsItsListener()
	{
		Play.Level1();
		// This reply shows the listener is up.
		Assert.StartsWith("HTTP/1.0 200", Play.Http(""));

		Object.Destroy(GameObject.Find("Webserver"));
		Play.Frames(1);
		System.Threading.Thread.Sleep(100);

		// The connection is made directly, without Play.Http's retries, so a refusal after the
		// Webserver object is destroyed fails at once.
		Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 9999));
	}
}
