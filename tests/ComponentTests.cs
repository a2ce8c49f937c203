using UnityEngine;
using Xunit;

// The level components on scene objects, run by the engine stand-in's frames.
public class ComponentTests
{
	[Fact]
	public void ActivationTriggerSwitchesTheEnteringObjectsChildrenAndRestartsTheScene()
	{
		Play.Empty();
		// "Scene" starts at (1, 2); the restart is expected to put it back there after it was
		// moved to (7, 8, 9).
		GameObject scene = Level1.Put("Scene", 1, 2);
		GameObject trigger = Level1.Put("trigger", 0, 0);
		trigger.AddComponent<Collider>();
		trigger.AddComponent<ActivationTrigger>();
		// At x = 5 the unit boxes don't overlap (5 × 2 = 10 is not under 1 + 1), so the first
		// frame runs Start with no trigger; moving the switcher to the origin makes them overlap
		// and sends OnTriggerEnter.
		GameObject switcher = Level1.Put("switcher", 5, 0);
		switcher.AddComponent<Collider>();
		Level1.Put("[activate]door", 0, 0, switcher).SetActiveRecursively(false);
		Level1.Put("[deactivate]wall", 0, 0, switcher);
		Level1.Put("[restart]", 0, 0, switcher);
		Play.Frames(1);
		scene.transform.position = new Vector3(7, 8, 9);

		switcher.transform.position = new Vector3(0, 0, 0);
		Play.Frames(1);

		Assert.NotNull(GameObject.Find("[activate]door"));
		Assert.Null(GameObject.Find("[deactivate]wall"));
		Assert.Equal(new Vector3(1, 2, 0), scene.transform.position);
	}

	[Fact]
	public void BallFliesForOneAndAHalfSecondsAfterAKick()
	{
		Play.Empty();
		GameObject ballObject = Level1.Put("Ball", 0, 0);
		Ball ball = ballObject.AddComponent<Ball>();
		ball.visualObject = Level1.Put("visual", 0, 0, ballObject);
		Play.Frames(1);

		ball.StartKick();
		Play.Frames(10);
		Assert.Equal(5f, ballObject.transform.position.y, 3);
		Assert.Equal(145f, ball.visualObject.transform.rotation.eulerAngles.z, 2);
		// Two seconds outlast the flight of one and a half, so the ten frames after it must leave
		// the ball where it landed.
		Play.Seconds(2);
		float landed = ballObject.transform.position.y;
		Play.Frames(10);

		Assert.Equal(38f, landed, 0);
		Assert.Equal(landed, ballObject.transform.position.y);
		Assert.Equal(2, ball.GetHits());
	}

	[Fact]
	public void LevelMenuSendsThePlayfieldBoundsToEveryRunner()
	{
		Play.Level1();
		Runner phone = Play.Join("phone", 0, 0);
		Runner bot = Play.Logic.CheckForDeviceId("bot1", "");

		foreach (Runner runner in new[] { phone, bot }) {
			// The playfield sits at (0, 0) with scale (40, 50), so half of each size gives x from
			// −20 to 20 and y from −25 to 25.
			Assert.Equal(-20f, runner.gamefieldXMin);
			Assert.Equal(20f, runner.gamefieldXMax);
			Assert.Equal(-25f, runner.gamefieldYMin);
			Assert.Equal(25f, runner.gamefieldYMax);
		}
	}

	[Fact]
	public void LevelMenuSceneSpeedReachesTheGameLogicAndEveryRunner()
	{
		Play.Level1();
		Runner bot = Play.Logic.CheckForDeviceId("bot1", "");
		Assert.Equal(-0.08f, bot.gameLogicSpeed);

		// The phone, which joins only after this change, is expected to get the new speed as well.
		GameObject.Find("LevelMenuScene").SendMessage("SetGamefieldSpeed", -0.2f);

		Assert.Equal(-0.2f, bot.gameLogicSpeed);
		Assert.Equal(-0.2f, Play.Join("phone", 0, 0).gameLogicSpeed);
	}

	[Fact]
	public void MenuButtonLoadsLevel1()
	{
		Play.Empty();
		Engine.RegisterLevel("level1", Level1.Build);
		GameObject menu = Level1.Put("menu", 0, 0);
		menu.AddComponent<MenuLevelStartGame>();
		Play.Frames(1);

		menu.SendMessage("ButtonClick");
		// LoadLevel only marks the level; the next frame destroys every object that is not kept
		// and runs Level1.Build.
		Play.Frames(1);

		Assert.NotNull(GameObject.Find("GameLogic"));
		// The destroyed menu is still a live reference, so only the overloaded == treats it as
		// null, and Assert.Null would not.
		Assert.True(menu == null);
	}

	[Fact]
	public void SideTrafficMovesItsWayScaledBySpeedType()
	{
		Play.Empty();
		string[] directions = { "left", "right", "up", "down", "sideways" };
		GameObject[] cars = new GameObject[directions.Length];
		for (int i = 0; i < cars.Length; i++) {
			cars[i] = Level1.Put("car", 0, 0);
			NPCSideTraffic traffic = cars[i].AddComponent<NPCSideTraffic>();
			traffic.direction = directions[i];
			traffic.speedType = 2;
		}

		Play.Frames(10);

		Assert.Equal(-2.67f, cars[0].transform.position.x, 3);
		Assert.Equal(2.67f, cars[1].transform.position.x, 3);
		Assert.Equal(2.67f, cars[2].transform.position.y, 3);
		Assert.Equal(-2.67f, cars[3].transform.position.y, 3);
		// "sideways" is none of the ways a car moves, so it stays at the origin.
		Assert.Equal(new Vector3(0, 0, 0), cars[4].transform.position);
	}

	[Fact]
	public void OnOffShowsAndHidesItsChildrenInTurn()
	{
		Play.Empty();
		GameObject blinker = Level1.Put("blinker", 0, 0);
		OnOff onOff = blinker.AddComponent<OnOff>();
		Level1.Put("[activate]light", 0, 0, blinker);
		Level1.Put("[deactivate]shade", 0, 0, blinker).SetActiveRecursively(false);

		Play.Seconds(1.1f);
		Assert.Null(GameObject.Find("[activate]light"));
		Assert.NotNull(GameObject.Find("[deactivate]shade"));

		Play.Seconds(1.5f);
		onOff.StartTimer();
		Play.Seconds(1.5f);
		Assert.Null(GameObject.Find("[activate]light"));
		Play.Seconds(1f);
		Assert.NotNull(GameObject.Find("[activate]light"));
		Assert.Null(GameObject.Find("[deactivate]shade"));
	}

	[Fact]
	public void RotateSpriteTurnsEachStep()
	{
		Play.Empty();
		GameObject sprite = Level1.Put("sprite", 0, 0);
		sprite.AddComponent<RotateSprite>();

		Play.Frames(10);

		Assert.Equal(11f, sprite.transform.rotation.eulerAngles.z, 3);
	}

	[Fact]
	public void ShootFliesItsWayForOneSecondThenDestroysItself()
	{
		Play.Empty();
		GameObject shot = Level1.Put("Shoot", 0, 0);
		shot.AddComponent<Shoot>();
		Play.Frames(1);

		shot.SendMessage("StartShoot", "down");
		Play.Frames(10);
		Assert.Equal(-4f, shot.transform.position.y, 3);
		Play.Seconds(1f);

		Assert.True(shot == null);
	}

	[Fact]
	public void ForwardTriggerMovesDownAndJumpsUpBelowMinus47()
	{
		Play.Empty();
		GameObject field = Level1.Put("field", 0, -46.95f);
		field.AddComponent<SpeedRaceFieldForwardTrigger>();

		Play.Frames(1);
		// From −46.95 the expected values fit a step of 0.06 down and a jump of 80 once below −47:
		// −47.01 + 80 = 32.99, then 32.93.
		Assert.Equal(32.99f, field.transform.position.y, 3);
		Play.Frames(1);
		Assert.Equal(32.93f, field.transform.position.y, 3);
	}

	[Fact]
	public void GameGoingDownMovesDownEachStep()
	{
		Play.Empty();
		GameObject field = Level1.Put("field", 0, -46.95f);
		field.AddComponent<SpeedRaceGameGoingDown>();

		Play.Frames(10);

		// Ten steps of 0.06 take −46.95 to −47.55; unlike the forward trigger, nothing jumps back
		// up.
		Assert.Equal(-47.55f, field.transform.position.y, 3);
	}
}
