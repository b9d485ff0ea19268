/*
 * Checks that Deserializer.deserializeData fills a plain object from XML bytes: lower-case
 * underscored names map to the matching fields, a value can come from an attribute or from a child
 * element's value attribute, list items may mix both forms, and fields the XML never names keep
 * their initial values. A second test checks that malformed XML throws SerializationException with
 * the given path in its message.
 */
using System.Collections.Generic;
using System.Text;
using MeldeMex;
using Xunit;

namespace Game.Tests
{
	public class DeserializerTests
	{
		public class Part
		{
			public string Id;
			public int Amount;
		}

		public class Definition
		{
			public float MaxHealth = 1f;
			public int StackSize;
			public Gender DefaultGender;
			public List<Part> Parts;
			public string Untouched = "kept";
		}

		public enum Gender { Male, Female }

		[Fact]
		public void FillsFieldsFromElementsAttributesAndLists()
		{
			string xml = "<definition stack_size=\"12\"><max_health value=\"2.5\"/><default_gender value=\"Female\"/>"
				+ "<parts><part id=\"wood\" amount=\"3\"/><part><id value=\"stone\"/><amount value=\"1\"/></part></parts></definition>";
			Definition definition = new Definition();

			Deserializer.deserializeData(Encoding.UTF8.GetBytes(xml), "test", definition);

			Assert.Equal(2.5f, definition.MaxHealth);
			Assert.Equal(12, definition.StackSize);
			Assert.Equal(Gender.Female, definition.DefaultGender);
			Assert.Equal(new[] { "wood", "stone" }, definition.Parts.ConvertAll(p => p.Id));
			Assert.Equal(new[] { 3, 1 }, definition.Parts.ConvertAll(p => p.Amount));
			Assert.Equal("kept", definition.Untouched);
		}

		[Fact]
		public void MalformedXmlIsReportedWithThePath()
		{
			// The root element is never closed, so the XML is malformed.
			SerializationException e = Assert.Throws<SerializationException>(() => Deserializer.deserializeData(Encoding.UTF8.GetBytes("<definition>"), "broken_file", new Definition()));
			Assert.Contains("broken_file", e.Message);
		}
	}
}
