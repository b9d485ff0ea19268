using System.Diagnostics;
using System.IO;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class KnowledgeTests
	{
		private readonly ITestOutputHelper mOut;
		public KnowledgeTests(ITestOutputHelper output) { mOut = output; }

		[Fact]
		public void Scratch()
		{
			GameRun.start();
			GameRun.newGame();
			KnowledgeManager.CurrentInstance.addKnowledge("test", 40, null, Vector3.zero);
			GameRun.key(KeyCode.F7);
			mOut.WriteLine(GameRun.screen());
			GameRun.click("icon_composite_tools");
			mOut.WriteLine("---- after composite: k=" + KnowledgeManager.CurrentInstance.getKnowledgeAmount() + " era=" + KnowledgeManager.CurrentInstance.getEra());
			mOut.WriteLine(GameRun.screen());
			GameRun.click("icon_mesolithic");
			mOut.WriteLine("---- after meso: k=" + KnowledgeManager.CurrentInstance.getKnowledgeAmount() + " era=" + KnowledgeManager.CurrentInstance.getEra());
			mOut.WriteLine(GameRun.screen());
			GameRun.frames(200);
			mOut.WriteLine("---- later: k=" + KnowledgeManager.CurrentInstance.getKnowledgeAmount() + " era=" + KnowledgeManager.CurrentInstance.getEra());
			mOut.WriteLine(GameRun.screen());
		}
	}
}
