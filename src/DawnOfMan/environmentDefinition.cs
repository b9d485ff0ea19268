/*
 * Plain data holders describing an environment: its seasons, tree overrides, allowed deposits and
 * assorted terrain factors. The only behaviour here is lookup over the tree override list and the
 * deposit list.
 */
using UnityEngine;

namespace DawnOfMan {
	public class SeasonDefinition {
		public string Id;
		public string SetupId;
		public string SnowSetupId;
		public float VeryWindyChance;
		public float WindyChance = 0.5f;
		public float PrecipitationChance;
		public float Duration;
		public float MinTemperature;
		public float MaxTemperature = 20.0f;
		public bool ReducedFauna;

		public float FishBoost;

		/// <summary>
		/// Returns Id, so a season shows up by its id wherever it is turned into text.
		/// </summary>
		public override string ToString () {
			return Id;
		}
	}

	public class TreeOverridePrototype {
		public string Id;
		public float MinAltitude;
		public float MaxAltitude;
	}

	public class EnvironmentDefinition {
		public bool TreesEverywhere;
		public float ResourceFactor = 1.0f;
		public float FordDistanceFactor = 1.0f;
		public int MaxRiverForks = -1;
		public float SunAngleFactor = 1.0f;
		public float DistanceHeightOffset = float.MaxValue;
		public float[] NoiseAmplitudes;
		public string[] Trees;
		public string[] Deposits;
		public SeasonDefinition[] Seasons;
		public TreeOverridePrototype[] TreeOverridePrototypes;

		/// <summary>
		/// Linear search that returns the first entry whose Id matches. It returns null when
		/// nothing matches or when no overrides are configured.
		/// </summary>
		public TreeOverridePrototype findTreeOverridePrototype(string treeId) {
			if (TreeOverridePrototypes != null) {
				for (int i = 0; i < TreeOverridePrototypes.Length; i++) {
					if (TreeOverridePrototypes [i].Id == treeId) {
						return TreeOverridePrototypes [i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// A null Deposits array means no restriction, so it reports true. An empty array is the
		/// only case that reports false.
		/// </summary>
		public bool anyDeposits() {
			return Deposits == null || Deposits.Length > 0;
		}

		/// <summary>
		/// A null Deposits array lets every deposit through; otherwise the deposit must appear in
		/// the list.
		/// </summary>
		public bool hasDeposit(string deposit) {
			return Deposits == null || System.Array.IndexOf (Deposits, deposit) != -1;
		}
	}
}
