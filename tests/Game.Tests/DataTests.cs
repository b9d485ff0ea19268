using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's data: every definition loads through the game's own loaders, and every string and
	// entity type that a definition names exists.
	public class DataTests
	{
		private readonly List<string> mMissing = new List<string>();

		// Every object that a definition holds, down through the game's own classes, arrays, lists
		// and dictionaries.
		private static List<object> parts(object root)
		{
			List<object> result = new List<object>();
			HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
			Stack<object> stack = new Stack<object>();
			stack.Push(root);
			while (stack.Count > 0)
			{
				object part = stack.Pop();
				if (part == null || !(part is IList || part is IDictionary || part.GetType().Assembly == typeof(Scenario).Assembly) || !seen.Add(part))
				{
					continue;
				}
				result.Add(part);
				foreach (object inner in part is IDictionary map ? map.Values : part as IList ?? (IEnumerable)(
					from type in new[] { part.GetType() }.Concat(ancestors(part.GetType()))
					from field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					select field.GetValue(part)))
				{
					stack.Push(inner);
				}
			}
			return result;
		}

		private static IEnumerable<Type> ancestors(Type type)
		{
			for (type = type.BaseType; type != null; type = type.BaseType)
			{
				yield return type;
			}
		}

		// A string the game looks up by key shows "[key]" when the key is missing.
		private void shown(string what, string text)
		{
			if (Regex.IsMatch(text, @"\[[a-z0-9_]+\]"))
			{
				mMissing.Add(what + ": " + text);
			}
		}

		private void named(string what, string key)
		{
			shown(what, StringList.get(key));
		}

		// The references by id (to entity types, to goals) that the parts hold, each resolved as the
		// game resolves it when it uses one.
		private void resolve(string what, object root, Type refType)
		{
			foreach (object reference in parts(root).Where(p => p.GetType() == refType || p.GetType().IsGenericType && p.GetType().GetGenericTypeDefinition() == refType))
			{
				try
				{
					reference.GetType().GetProperty("Value").GetValue(reference);
				}
				catch (TargetInvocationException e)
				{
					mMissing.Add(what + ": " + e.InnerException.Message);
				}
			}
		}

		[Fact]
		public void EveryDefinitionLoadsAndEveryIdItNamesExists()
		{
			GameRun.start();
			GameRun.newGame();
			checkEntityTypes();
			checkHelpHintsAndAchievements();
			checkScenarios();
			Assert.True(mMissing.Count == 0, string.Join("\n", mMissing.Distinct()));
		}

		// Loaded by the running game: every definition that a folder holds, as the list names them
		// (Animals/WildBoar/wild_boar), with its name (and a buildable's tooltip) and the types it names.
		private void checkEntityTypes()
		{
			EntityTypeManager types = EntityTypeManager.CurrentInstance;
			string folder = Path.Combine(Engine.resourcesPath, "EntityTypes");
			foreach (string definition in Directory.GetDirectories(folder).SelectMany(Directory.GetDirectories))
			{
				if (types.findById(Util.camelCaseToLowerCase(Path.GetFileName(definition))) == null)
				{
					mMissing.Add("not loaded: " + definition);
				}
			}
			foreach (EntityType type in types.getEntityTypes())
			{
				shown(type.getId(), type.getName());
				if (type is BuildableType)
				{
					shown(type.getId(), type.getShortDescription());
				}
				resolve(type.getId(), type, typeof(EntityTypeRef<>));
			}
		}

		// The help that the running game built (a hint opens the topic of its id), and the hint and
		// achievement definitions.
		private void checkHelpHintsAndAchievements()
		{
			foreach (object part in parts(HelpManager.CurrentInstance))
			{
				if (part is HelpTopic topic)
				{
					shown("help " + topic.getId(), topic.getTitle() + topic.getDescription() + topic.getContext());
				}
				else if (part is HelpLinkGroup group && group.getName() != null)
				{
					shown("help", group.getName());
				}
			}
			foreach (Hint hint in parts(HintManager.CurrentInstance).OfType<Hint>())
			{
				if (HelpManager.CurrentInstance.findTopic(hint.getId()) == null)
				{
					mMissing.Add("a hint without a help topic: " + hint.getId());
				}
			}
			resolve("hints", HintManager.CurrentInstance, typeof(EntityTypeRef<>));
			AchievementManager achievements = Singleton<AchievementManager>.Instance;
			for (int i = 0; i < achievements.getAchievementCount(); i++)
			{
				shown("achievement", achievements.getAchievement(i).getName());
				shown("achievement", achievements.getAchievement(i).getDescription());
			}
			resolve("achievements", achievements, typeof(EntityTypeRef<>));
		}

		// Each scenario of the list (as the title lists it) and the tutorial, at each of its
		// locations, loaded as a game loads its own, in the running game's place (whose
		// TerrainManager takes the location's environment).
		private void checkScenarios()
		{
			List<string> paths = Deserializer.getPathList(Scenario.ScenarioListPath).Select(p => Scenario.ScenarioPath + "/" + p + ".scn").Append(Scenario.TutorialPath).ToList();
			foreach (string file in Directory.GetFiles(Path.Combine(Engine.resourcesPath, Scenario.ScenarioPath), "*.scn.xml", SearchOption.AllDirectories))
			{
				if (!paths.Contains(Path.ChangeExtension(Path.GetRelativePath(Engine.resourcesPath, file), null)))
				{
					mMissing.Add("not listed: " + file);
				}
			}
			Scenario.CurrentInstance.destroy();
			foreach (string path in paths)
			{
				ScenarioMetadata metadata = new ScenarioMetadata();
				Deserializer.deserializePath(path, metadata);
				Scenario scenario = null;
				for (int i = 0; i < metadata.Locations.Length; i++)
				{
					scenario = new Scenario();
					scenario.load(path, i);
					named(path, metadata.Locations[i].Id);
					resolve(path, scenario, typeof(GoalRef));
					resolve(path, scenario, typeof(EntityTypeRef<>));
					scenario.destroy();
				}
				named(path, "scenario_" + scenario.getId());
				if (path != Scenario.TutorialPath)
				{
					foreach (string key in new[] { "_subtitle", "_description", "_context" })
					{
						named(path, "scenario_" + scenario.getId() + key);
					}
				}
				foreach (object part in parts(scenario))
				{
					switch (part)
					{
						case Milestone milestone:
							named(path, "milestone_" + milestone.getId());
							named(path, "milestone_" + milestone.getId() + "_description");
							break;
						case Goal goal:
							named(path, "goal_" + goal.getId());
							break;
						case ActionShowMessage _:
						case ActionSetGoalsHint _:
							// the string ids that the action's state holds (a goals hint may have none)
							foreach (object state in parts(part).Where(p => p.GetType().DeclaringType == part.GetType()))
							{
								foreach (string key in state.GetType().GetFields().Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(state)).Where(k => k != null))
								{
									named(path, key);
								}
							}
							break;
					}
				}
			}
		}
	}
}
