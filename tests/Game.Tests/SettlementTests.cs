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
	public class SettlementTests
	{
		private readonly ITestOutputHelper mOut;
		public SettlementTests(ITestOutputHelper output) { mOut = output; }

		[Fact]
		public void ZzExplore()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Alpha4);
			mOut.WriteLine("scale " + TimeManager.CurrentInstance.getTimeScale());
			Stopwatch sw = Stopwatch.StartNew();
			for(int i = 0; i < 40; i++)
			{
				GameRun.frames(1000);
				SeasonManager s = SeasonManager.CurrentInstance;
				EntityManager e = EntityManager.CurrentInstance;
				string humans = "";
				foreach(Human h in e.getTeamEntities(Team.Player).getHumans()) humans += string.Format(" [{0}{1}{2} {3} {4}]", h.getAge().ToString()[0], h.getYearsOld(), h.isAlive() ? "" : "+", h.isPregnant() ? "P" : "", h.getStateName().Replace("BeingState", ""));
				int wild = e.getTeamEntities(Team.Nature).getAnimals().Count;
				mOut.WriteLine(string.Format("{0} ms t={1:0.000} {2} {3} T={4:0.0} res={5} cap={6} animals={7} plants={8}{9}", sw.ElapsedMilliseconds, s.getTimeOfYear(), s.getSeasonId(), TerrainManager.CurrentInstance.getWeather(), s.getTemperature(), e.getResidentCount(), e.getHumanCapacity(), wild, e.getPlantCount(), humans));
			}
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
