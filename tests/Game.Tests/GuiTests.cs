/*
 * Builds GUI pieces on a running title screen and checks how GuiManager lays them out and routes
 * clicks. Each test first reaches the title state through GameRun, then creates panels through
 * GuiManager.Instance and runs frames so they are laid out before positions are read or clicks are
 * sent.
 */
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The GUI framework as the title screen runs it: GuiManager with its skin, drawn and fed
	// events by GameManager every frame.
	public class GuiTests
	{
		private static void toTitle()
		{
			GameRun.start();
			GameRun.until(() => GameRun.state() == "GameStateTitle", 3000, "title");
			GameRun.frames(2);
		}

		/// <summary>
		/// Sizes are read as width and height pairs, one spacing cell per pair, so their count must
		/// be even.
		/// </summary>
		private static GuiGridLayout grid(int columns, params float[] sizes)
		{
			GuiGridLayout layout = new GuiGridLayout(columns);
			layout.setOuterMargin(5);
			layout.setInnerMargin(2);
			for (int i = 0; i < sizes.Length; i += 2)
			{
				layout.add(new GuiSpacing(sizes[i], sizes[i + 1]));
			}
			return layout;
		}

		[Fact]
		public void GridPlacesCellsRowByRowAndGrowsWithThem()
		{
			toTitle();
			GuiGridLayout layout = grid(2, 10, 20, 30, 5, 15, 15);
			GuiPanel panel = GuiManager.Instance.createPanel(layout, AlignmentFlags.None, GuiPanelFlags.NoBackground);
			panel.setPosition(new Vector2(100, 200));
			GameRun.frames(1);

			// columns 15 and 30 wide, rows 20 and 15 high
			Assert.Equal(new Vector2(5 + 15 + 2 + 30 + 5, 5 + 20 + 2 + 15 + 5), layout.getSize());
			// The fourth cell goes in the second row's second column. That column widens from 30
			// to 40, so the width goes from 57 to 67. The row stays 15 high because 8 is lower, so
			// the height stays 47.
			GuiSpacing added = new GuiSpacing(40, 8);
			layout.add(added);
			GameRun.frames(1);
			Assert.Equal(new Vector2(5 + 15 + 2 + 40 + 5, 5 + 20 + 2 + 15 + 5), layout.getSize());
			Assert.Equal(new Vector2(100 + 5 + 15 + 2, 200 + 5 + 20 + 2), added.getPosition());
		}

		[Fact]
		public void AutoGridPutsEveryCellInOneRow()
		{
			toTitle();
			GuiGridLayout layout = grid(GuiGridLayout.AUTO, 10, 20, 30, 5, 15, 15);
			layout.setPosition(new Vector2(0, 0));

			// With AUTO every cell lands in one row: the widths 10, 30 and 15 with two inner
			// margins between them, and the height of the tallest cell, 20.
			Assert.Equal(new Vector2(5 + 10 + 2 + 30 + 2 + 15 + 5, 5 + 20 + 5), layout.getSize());
		}

		/// <summary>
		/// Every button's callback adds to this shared counter, and each test sets it to zero
		/// before counting.
		/// </summary>
		private static int sClicks;

		private static GuiButton button(Vector2 position, GuiPanelFlags flags = GuiPanelFlags.None)
		{
			GuiButton button = new GuiButton("Press", GuiElementSize.Small, () => sClicks++);
			GuiManager.Instance.createPanel(button, AlignmentFlags.None, flags).setPosition(position);
			GameRun.frames(1);
			return button;
		}

		private static void click(Vector2 point)
		{
			Engine.click(point.x, point.y);
			GameRun.frames(3);
		}

		[Fact]
		public void ClickInsideAButtonRunsItsCallbackAndOneOutsideDoesNot()
		{
			toTitle();
			sClicks = 0;
			GuiButton pressed = button(new Vector2(900, 500));
			Vector2 inside = pressed.getPosition() + pressed.getSize() * 0.5f;

			click(inside);
			Assert.Equal(1, sClicks);
			// This point is two pixels left of the button's left edge at mid-height, just outside
			// it, so the count must stay at 1.
			click(pressed.getPosition() + new Vector2(-2, pressed.getHeight() * 0.5f));
			Assert.Equal(1, sClicks);
		}

		[Fact]
		public void ModalPanelTakesTheInputFromThePanelsUnderIt()
		{
			toTitle();
			sClicks = 0;
			GuiButton under = button(new Vector2(900, 500));
			// The modal panel sits top-left, far from the button, yet it still takes the click
			// until it is removed.
			GuiPanel modal = GuiManager.Instance.createPanel(new GuiSpacing(50, 50), AlignmentFlags.Top | AlignmentFlags.Left, GuiPanelFlags.Modal);
			Vector2 inside = under.getPosition() + under.getSize() * 0.5f;

			click(inside);
			Assert.Equal(0, sClicks);
			GuiManager.Instance.removePanel(modal);
			click(inside);
			Assert.Equal(1, sClicks);
		}
	}
}
