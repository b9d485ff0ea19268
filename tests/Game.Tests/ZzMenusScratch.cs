using UnityEngine;
using Xunit;
namespace Game.Tests
{
	public class ZzMenusScratch
	{
		[Fact]
		public void Scratch()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.frames(5);
			System.IO.File.WriteAllText("/tmp/menus/scr0.txt", GameRun.screen());
			GameRun.key(KeyCode.F1);
			System.IO.File.WriteAllText("/tmp/menus/scr1.txt", GameRun.screen());
		}
	}
}
