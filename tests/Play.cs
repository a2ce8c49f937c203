using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in's scene and clock are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's scene "level1" on the engine stand-in and steps it frame by frame; what the
// screen shows (text meshes, sounds, GUI labels) is read from the console output.
public static class Play
{
	public static StringWriter Output = new StringWriter();

	public static GameLogic Logic { get { return GameObject.Find("GameLogic").GetComponent<GameLogic>(); } }

	// Builds an empty scene for a component's own objects.
	public static void Empty()
	{
		Engine.Reset();
		Output = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(Output));
	}

	public static void Level1(bool userInteraction = false)
	{
		Empty();
		Engine.RegisterLevel("level1", () => {
			global::Level1.Build();
			Set(Logic, "webserverUserInteraction", userInteraction);
		});
		Application.LoadLevel("level1");
		Engine.Step();
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++) {
			Engine.Step();
		}
	}

	public static void Seconds(float seconds)
	{
		Frames((int)Math.Round(seconds / 0.02f));
	}

	// Leaves the intro with a key, as a player does.
	public static void Key(string key)
	{
		Engine.PressKey(key);
		Engine.Step();
	}

	// A phone that joins with its first command, through GameLogic as the web server hands it on.
	public static Runner Join(string deviceId, float x, float y)
	{
		Logic.DoAction("[pingme]", deviceId, "");
		Runner runner = Logic.CheckForDeviceId(deviceId, "");
		runner.transform.position = new Vector3(x, y, 0);
		return runner;
	}

	// Takes the scene's two bots out of the game, for tests that count runners.
	public static void RemoveBots()
	{
		foreach (string deviceId in new[] { "bot1", "bot2" }) {
			Runner bot = Logic.CheckForDeviceId(deviceId, "");
			bot.activeObject = false;
			bot.gameObject.SetActiveRecursively(false);
		}
	}

	public static string Shown(string objectName)
	{
		string output = "\n" + Output;
		int at = output.LastIndexOf("\n" + objectName + ": ");
		return at == -1 ? null : output.Substring(at + objectName.Length + 3).Split('\n')[0];
	}

	public static object Get(object target, string field)
	{
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
	}

	public static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	// One request to the game's web server on this machine; the whole reply, one char a byte.
	public static string Http(string path)
	{
		for (int attempt = 0; ; attempt++) {
			try {
				using (TcpClient client = new TcpClient("127.0.0.1", 9999)) {
					NetworkStream stream = client.GetStream();
					byte[] request = Encoding.ASCII.GetBytes("GET /" + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
					stream.Write(request, 0, request.Length);
					return new StreamReader(stream, Encoding.GetEncoding("iso-8859-1")).ReadToEnd();
				}
			} catch (SocketException) when (attempt < 30) {
				Thread.Sleep(100);
			}
		}
	}
}
