/*
 * Charts one tracked variable at a time from ChartsManager, with a row of toggle buttons to pick
 * the variable. populateLayout rebuilds the toggles and the chart, then calls onVariable to
 * restore the current choice. onVariable stores the index, refreshes the chart and sets the
 * toggles so only the chosen one is on. The chart reads its data through getCurrentValues, which
 * looks up the stored index.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{

public class GuiChartsPanel : GuiInfoPanel
{
	/// <summary>
	/// Index of the shown variable. It starts at 0 and is kept across calls to populateLayout, so a
	/// rebuilt layout keeps the same selection.
	/// </summary>
	int mCurrentVariable;

	GuiChart mChart;
	GuiGridLayout mMainLayout;

	List<GuiButtonToggle> mToggles = new List<GuiButtonToggle>();

	public GuiChartsPanel()
	{
	}

	protected override GuiLayout createLayout()
	{
		mMainLayout = new GuiGridLayout(1, GuiFlags.None);
		populateLayout();

		return mMainLayout;
	}

	public void populateLayout()
	{
		mMainLayout.clear();
		mMainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
		mMainLayout.setInnerMargin(0.0f);

		ChartsManager chartsManager = TransientSingleton<ChartsManager>.CurrentInstance;

		mToggles.Clear();

		GuiGridLayout controls = new GuiGridLayout(-1, GuiFlags.None);
		controls.setOuterMargin(GuiConstants.getMargin());
		int trackedVariableCount = chartsManager.getTrackedVariableCount();
		for(int i = 0; i < trackedVariableCount; ++i)
		{
			TrackedVariable trackedVariable = chartsManager.getTrackedVariable(i);
			// The loop index is the toggle's tag; onVariable casts it back to int.
			GuiButtonToggle button = new GuiButtonToggle(trackedVariable.getIcon(), trackedVariable.getName(), GuiElementSize.Small, onVariable, i, 0.0f, GuiFlags.LeftClickToggle);
			mToggles.Add(button);

			GuiElement buttonElement = button;
			if(!trackedVariable.isColorIcon())
			{
				buttonElement = new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
			}

			controls.add(buttonElement);
		}

		mMainLayout.add(controls);

		GuiGridLayout chartLayout = new GuiGridLayout(-1, GuiFlags.None);
		chartLayout.setOuterMargin(GuiConstants.getMargin());
		// The chart size follows the screen height at 2:1; a height of 1080 gives 972 by 486.
		mChart = new GuiChart(new Vector2(Screen.height * 0.9f, Screen.height * 0.45f), getCurrentValues, GuiFlags.None);
		// This must run after mChart is assigned, because onVariable refreshes it, and after
		// mToggles is filled, so the right toggle is switched on.
		onVariable(mCurrentVariable);

		chartLayout.add(mChart);

		mMainLayout.add(chartLayout);
	}

	private void onVariable(object parameter)
	{
		mCurrentVariable = (int)parameter;
		mChart.refresh();

		for(int i = 0; i < mToggles.Count; ++i)
		{
			// Each toggle is set on or off here, so exactly one stays on even after a click
			// toggles another.
			mToggles[i].setValue(mCurrentVariable == i);
		}
	}

	private int[] getCurrentValues()
	{
		return TransientSingleton<ChartsManager>.CurrentInstance.getTrackedVariableValues(mCurrentVariable).ToArray();
	}

	public override string getTitle()
	{
		return StringList.get("charts");
	}

	public override Texture2D getIcon()
	{
		return GlobalResources.getIcon(Icon.Charts);
	}

	public override GameAction getGameAction()
	{
		return GameAction.OpenPanelCharts;
	}
}
}
