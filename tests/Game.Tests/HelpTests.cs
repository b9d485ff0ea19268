using System.Collections.Generic;
using DawnOfMan;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The help that HelpManager builds when a game loads, and the help panel that shows it.
	public class HelpTests
	{
		[Fact]
		public void HelpKeyOpensTheMainTopicAndLinksLeadToTopicsAndBack()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.F1);
			GameRun.until(() => GameRun.shows("Choose a topic."), 10, "main help topic");

			GameRun.click("Hunting");
			Assert.True(GameRun.shows("Select an animal and choose Hunt."), GameRun.screen());
			Assert.False(GameRun.shows("Choose a topic."), GameRun.screen());
			// back through the history button that the main topic left
			GameRun.click("Help");
			Assert.True(GameRun.shows("Choose a topic."), GameRun.screen());
		}

		[Fact]
		public void EveryLinkLeadsToTheTopicItNames()
		{
			GameRun.start();
			GameRun.newGame();
			HelpManager help = HelpManager.CurrentInstance;
			Assert.Equal("Hunting", help.findTopic("hunting").getTitle());

			// every topic reachable from the main one, through every link of its groups
			List<string> missing = new List<string>();
			HashSet<HelpTopic> seen = new HashSet<HelpTopic> { help.getMainTopic() };
			Queue<HelpTopic> topics = new Queue<HelpTopic>(seen);
			while (topics.Count > 0)
			{
				HelpTopic topic = topics.Dequeue();
				for (int i = 0; i < topic.getLinkGroupCount(); i++)
				{
					HelpLinkGroup group = topic.getLinkGroup(i);
					for (int j = 0; j < group.getLinkCount(); j++)
					{
						HelpTopic linked = help.findTopic(group.getLink(j));
						if (linked == null)
						{
							missing.Add(topic.getId() + " -> " + group.getLink(j));
						}
						else
						{
							Assert.Equal(group.getLink(j), linked.getId());
							if (seen.Add(linked))
							{
								topics.Enqueue(linked);
							}
						}
					}
				}
			}
			Assert.True(missing.Count == 0, "links to no topic: " + string.Join(", ", missing));
			Assert.True(seen.Count > 50, seen.Count + " topics reached");
		}
	}
}
