using System;
using System.Diagnostics;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
	public class ZzFarmingScratch
	{
		ITestOutputHelper mOut;
		public ZzFarmingScratch(ITestOutputHelper o) { mOut = o; }
		[Fact]
		public void Scratch()
		{
			Stopwatch sw = Stopwatch.StartNew();
			GameRun.start();
			GameRun.newGame();
			mOut.WriteLine("boot " + sw.Elapsed);
			sw.Restart();
			GameRun.key(KeyCode.Alpha4);
			SettlementManager.CurrentInstance.spawnTrader();
			Trader trader = EntityManager.CurrentInstance.getTypeEntities<Trader>().Cast<Trader>().First(t => t.getParentTrader() == null);
			mOut.WriteLine("trader at " + trader.getPosition() + " storage " + EntityManager.CurrentInstance.getFirstEntity<Structure>().getPosition());
			Vector3 st = EntityManager.CurrentInstance.getFirstEntity<Structure>().getPosition(); for (int i = 0; i < 60 && (trader.getPosition()-st).magnitude > 12; i++) { GameRun.frames(500); mOut.WriteLine(i + " " + trader.getPosition() + " idle " + trader.isIdle()); }
			mOut.WriteLine("time " + sw.Elapsed);
			System.IO.File.WriteAllText("/tmp/farming/scr0.txt", GameRun.screen());
			GameRun.click("A trader has arrived");
			GameRun.frames(100);
			Camera cam = GameCamera.CurrentInstance.getCameraComponent();
			Vector3 p = cam.WorldToScreenPoint(trader.getPosition() + Vector3.up);
			mOut.WriteLine("screen " + p + " cam " + cam.transform.position);
			Engine.click(p.x, Screen.height - p.y);
			GameRun.frames(5);
			mOut.WriteLine("selected " + Selection.CurrentInstance.getCount());
			System.IO.File.WriteAllText("/tmp/farming/scr1.txt", GameRun.screen());
		}
	}
}
