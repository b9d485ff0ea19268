/*
 * Lists the settlement's residents under three activity categories, each shown as a heading and a
 * scrollable grid of icon buttons. createLayout builds one label and scroll layout pair per
 * category. refreshCategoryLayouts then fills them, and update calls it again each time, so the
 * grids and counts are rebuilt on every update. getCategory picks a resident's category. Clicking
 * a resident hides the panel, selects that resident and moves the camera to them.
 */
using System;
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{

public class GuiActivityPanel : GuiInfoPanel
{
	/// <summary>
	/// Rows comes from the enum's Count sentinel, so a category added before Count gets its own
	/// label and scroll row, and the arrays below grow with it.
	/// </summary>
	const int Rows = (int)Category.Count;
	/// <summary>
	/// Icons per grid row; getWidth also multiplies by this value.
	/// </summary>
	const int Columns = 15;

	GuiGridLayout mMainLayout;
	/// <summary>
	/// Indexed by (int)Category and filled in createLayout, so refreshCategoryLayouts must not run
	/// before createLayout.
	/// </summary>
	GuiScrollLayout[] mCategoryLayout = new GuiScrollLayout[Rows];
	GuiLabel[] mCategoryLabel = new GuiLabel[Rows];

	public GuiActivityPanel()
	{
	}

	protected override GuiLayout createLayout()
	{
		mMainLayout = createMainLayout();
		mMainLayout.setMargin(0.0f);

		float width = getWidth();
		float height = getHeight();

		for(int r = 0; r < Rows; ++r)
		{
			Category category = (Category)r;

			// This empty grid only gives the scroll layout a first element; refreshCategoryLayouts
			// replaces it straight after the loop.
			GuiGridLayout gridLayout = new GuiGridLayout(Columns, GuiFlags.None);
			gridLayout.setWidth(width);
			gridLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

			mCategoryLabel[r] = new GuiLabel(StringList.get("activity_category_" + Util.camelCaseToLowerCase(category.ToString())), GuiElementSize.Medium, GuiFlags.AutoHeight, getWidth());
			mCategoryLabel[r].setTextColor(GuiSettings.Instance.TextColor);
			mCategoryLayout[r] = new GuiScrollLayout(gridLayout, height, GuiFlags.Background);

			mMainLayout.add(mCategoryLabel[r]);
			mMainLayout.add(mCategoryLayout[r]);

			// The spacing goes only between categories, never after the last one.
			if(r < Rows - 1)
			{
				mMainLayout.add(new GuiSpacing(1.0f, GuiConstants.getMargin()));
			}
		}

		refreshCategoryLayouts();

		return mMainLayout;
	}

	public float getWidth()
	{
		float innerMargin = GuiConstants.getMargin() * 0.5f;
		// With an icon size of 40 and a margin of 8: (40 + 4) * 15 = 660.
		return (GuiConstants.getIconSize(GuiElementSize.Medium) + innerMargin) * Columns;
	}

	public float getHeight()
	{
		float innerMargin = GuiConstants.getMargin() * 0.5f;
		// The multiplier is Rows, the category count, so each category's scroll area is about
		// three icon rows tall: (40 + 4) * 3 + 4 = 136 for the same sizes.
		return (GuiConstants.getIconSize(GuiElementSize.Medium) + innerMargin) * Rows + innerMargin;
	}

	private GuiGridLayout createCategoryLayout(Category category, out int totalMatches)
	{
		float width = getWidth();

		// All Resident entities are fetched again on each refresh; the cast below relies on this
		// list holding only Residents.
		List<Entity> entities = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Resident>();
		int count = entities.Count;

		GuiGridLayout gridLayout = new GuiGridLayout(Columns, GuiFlags.None);
		gridLayout.setWidth(width);
		gridLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

		totalMatches = 0;

		for(int i = 0; i < count; ++i)
		{
			Resident resident = (Resident)entities[i];
			// getCategory returns exactly one category per resident, so the counts across all rows
			// add up to the resident total.
			if(getCategory(resident) == category)
			{
				// The resident is the button's tag, and onClick receives it and casts it to Human.
				GuiButton buttonIllustration = new GuiButton(resident.getIcon(), resident.getName() + " (" + resident.getDescription().Trim() + ")", GuiElementSize.Medium, onClick, resident, 0.0f, GuiFlags.None);
				gridLayout.add(new GuiModifier(buttonIllustration, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));

				++totalMatches;
			}
		}

		return gridLayout;
	}

	private void refreshCategoryLayouts()
	{
		for(int r = 0; r < Rows; ++r)
		{
			Category category = (Category)r;
			int totalMatches = 0;
			mCategoryLayout[r].setElement(createCategoryLayout(category, out totalMatches));
			// The heading gets the match count appended, for example " x4" when four residents are
			// in that category.
			mCategoryLabel[r].setText(StringList.get("activity_category_" + Util.camelCaseToLowerCase(category.ToString())) + " x" + totalMatches);
		}

	}

	public override void update()
	{
		refreshCategoryLayouts();
	}

	public GuiGridLayout createMainLayout()
	{
		GuiGridLayout mainLayout = new GuiGridLayout(1, GuiFlags.None);
		return mainLayout;
	}

	public void onClick(object obj)
	{
		// The panel is hidden before the selection and camera change.
		this.setVisible(false);
		Human human = (Human)obj;
		TransientSingleton<Selection>.CurrentInstance.select(human);
		TransientSingleton<GameCamera>.CurrentInstance.focus(human.getPosition());
	}

	private enum Category
	{
		Tasks,
		Subsisting,
		Unproductive,

		Count
	}

	private Category getCategory(Human human)
	{
		// The order of checks matters: a resident who passes isPerformingTasks is counted under
		// Tasks even if isUnproductive is also true.
		if(this.isPerformingTasks(human))
		{
			return Category.Tasks;
		}
		else if(human.isUnproductive())
		{
			return Category.Unproductive;
		}
		else
		{
			return Category.Subsisting;
		}
	}

	private bool isSubsisting(Human human)
	{
		if(human.isRecovering())
		{
			return true;
		}

		if(human.isCooking())
		{
			return true;
		}

		if(!human.isActive())
		{
			return true;
		}

		Structure structure = human.getTargetEntity() as Structure;
		if(structure != null && structure.hasAnyFlag(EntityFlags.Shelter))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Any one of four conditions counts as a task: an assigned task, a Resource target, moving
	/// while carrying a resource, or a target structure flagged as storage.
	/// </summary>
	private bool isPerformingTasks(Human human)
	{
		if(human.getTask() != null)
		{
			return true;
		}

		if(human.getTargetEntity() is Resource)
		{
			return true;
		}

		if(human.isMoving() && human.isCarrying(SlotType.Resource))
		{
			return true;
		}

		Structure structure = human.getTargetEntity() as Structure;
		if(structure != null && structure.hasAnyFlag(EntityFlags.Storage))
		{
			return true;
		}

		return false;
	}

	public override string getTitle()
	{
		return StringList.get("activity");
	}

	public override Texture2D getIcon()
	{
		return GlobalResources.getIcon(Icon.Activity);
	}

	public override GameAction getGameAction()
	{
		return GameAction.OpenPanelActivity;
	}
}
}
