/*
 * Bundles a saved game's state object with header values: scenario, settlement name, population,
 * era and game time. It also holds a screenshot, which the constructor leaves unset.
 */
using MeldeMex;

namespace DawnOfMan
{
	public class Savegame 
	{
		/// <summary>
		/// Fixed at 28 by the initializer; the constructor does not change it.
		/// </summary>
		public int Version = 28;
		public string ScenarioId;
		public int Population;				// Population
		public string SettlementName;
		public Era Era;
		public double GameTime;				// GameTime
		public object State;
		public SerializableData Screenshot;

		public Savegame(object state, string scenarioId = null, string settlementName = null, int population = 0, Era era = Era.Paleolithic, double gameTime = 0)
		{
			ScenarioId = scenarioId;
			SettlementName = settlementName;
			Population = population;
			Era = era;
		
			State = state;
			GameTime = gameTime;
		}
	}
}
