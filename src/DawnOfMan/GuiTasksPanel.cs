/*
 * Builds a tasks panel showing a workload percentage and two scrolling grids of task cells. Tasks
 * with at least one performer go in the active grid and tasks with none go in the pending grid. A
 * cell holds up to three buttons: performer, task and target. Clicking the performer or the target
 * hides the panel, selects and focuses the camera, and right-clicking the task cancels it and asks
 * for a GUI refresh. createMainLayout must run before update, because update only swaps the
 * contents of the two scroll layouts it creates; the workload label is not rebuilt by update.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiTasksPanel : GuiInfoPanel
	{

		/// <summary>
		/// Kept as fields so update can replace their contents without rebuilding the rest of the
		/// panel.
		/// </summary>
		private GuiScrollLayout mActiveTasksLayout;
		private GuiScrollLayout mPendingTasksLayout;
		private GuiGridLayout mMainLayout;

		/// <summary>
		/// Column count of the active grid. Pending cells never have a performer button, so they
		/// are narrower and the pending grid uses TasksPerRow + 3 = 11 columns.
		/// </summary>
		private const int TasksPerRow = 8;

		public GuiTasksPanel() : base()
		{
		}

		protected override GuiLayout createLayout()
		{
			mMainLayout = createMainLayout();
			return mMainLayout;
		}
		public override void update()
		{
			mActiveTasksLayout.setElement(createTaskLayout(TasksPerRow, true));
			mPendingTasksLayout.setElement(createTaskLayout(TasksPerRow + 3, false));
		}

		public GuiGridLayout createMainLayout()
		{
			GuiGridLayout mainLayout = new GuiGridLayout(1, GuiFlags.None);
			mainLayout.setOuterMargin(0f);

			// Each scroll area is capped at a quarter of the screen height, for example 270 pixels
			// on a 1080-pixel screen.
			mActiveTasksLayout = new GuiScrollLayout(createTaskLayout(TasksPerRow, true), Screen.height * 0.25f, GuiFlags.Background);
			mPendingTasksLayout = new GuiScrollLayout(createTaskLayout(TasksPerRow + 3, false), Screen.height * 0.25f, GuiFlags.Background);

			GuiLabel lWorkload = new GuiLabel(StringList.get("workload") + " " + Mathf.RoundToInt(TaskManager.CurrentInstance.getWorkLoad() * 100) + "%", GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			lWorkload.setTooltip(StringList.get("tooltip_workload"));
			lWorkload.setTextColor(GuiSettings.Instance.TextColor);

			mainLayout.add(lWorkload);

			mainLayout.add(createLabel(StringList.get("active_tasks")));
			mainLayout.add(mActiveTasksLayout);
			mainLayout.add(new GuiSpacing(1, GuiConstants.getIconSize(GuiElementSize.Small)));
			mainLayout.add(createLabel(StringList.get("pending_tasks")));
			mainLayout.add(mPendingTasksLayout);

			return mainLayout;
		}

		public GuiLabel createLabel(string text)
		{
			GuiLabel lLabel = new GuiLabel(text, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
			lLabel.setTextColor(GuiSettings.Instance.TextColor);
			return lLabel;
		}

		private GuiGridLayout createTaskLayout(Task task)
		{
			// High-priority tasks tint all three buttons with HighPriorityTaskColor. Otherwise the
			// performer and target buttons use ButtonIconColor and the task icon uses IconColor.
			Color highPriorityColor = task.isHighPriority() ? GuiSettings.Instance.HighPriorityTaskColor : GuiSettings.Instance.ButtonIconColor;
			Color picColor = task.isHighPriority() ? GuiSettings.Instance.HighPriorityTaskColor : GuiSettings.Instance.IconColor;

			GuiGridLayout layout = new GuiGridLayout(GuiGridLayout.AUTO, GuiFlags.None);
			layout.setOuterMargin(getTaskOuterMargin());
			layout.setInnerMargin(0f);

			layout.setBackground(GlobalResources.getUiImage(UiImage.BoxTask), BackgroundType.Mosaic);

			//Add performer
			EntityList<Human> performers = task.getPerformers();
			// With null or zero performers, no performer button is added and the cell holds only
			// the task and target buttons.
			if (performers != null && performers.Count > 0)
			{
				Human firstPerformer = performers[0];
				if (performers.Count == 1)
				{
					string name = firstPerformer.getName() + "\n" + StringList.get("tooltip_performer");
					GuiButton performerBtn = new GuiButton(firstPerformer.getIcon(), name, GuiElementSize.Small, new VoidParameterCallback(onPerformer), firstPerformer, 0, GuiFlags.None);
					layout.add(new GuiModifier(performerBtn, highPriorityColor, ColorModifierType.ContentColor));
				}
				else
				{
					// Several performers are joined with ", " through their string form, so three
					// performers A, B, C give "A, B, C". Clicking still selects only the first
					// performer.
					string names = string.Empty;
					for (int i = 0; i < performers.Count - 1; i++)
					{
						names += performers[i] + ", ";
					}
					names += performers[performers.Count - 1];
					GuiButton performerBtn = new GuiButton(GlobalResources.getIcon(Icon.Humans), names, GuiElementSize.Small, new VoidParameterCallback(onPerformer), firstPerformer, 0, GuiFlags.None);
					layout.add(new GuiModifier(performerBtn, highPriorityColor, ColorModifierType.ContentColor));
				}
			}

			//Add action
			string taskTooltip = task.getName() + "\n" + StringList.get("tooltip_task");
			// The task button has no left-click callback; only a right-click does anything, and it
			// cancels the task.
			GuiButton taskBtn = new GuiButton(task.getIcon(), taskTooltip, GuiElementSize.Small, null);
			taskBtn.setRightClickCallback(new VoidParameterCallback(onCancelTask), task);
			layout.add(new GuiModifier(taskBtn, picColor, ColorModifierType.ContentColor));

			//Add target
			GuiButton targetBtn = new GuiButton(task.getTargetIcon(), task.getTargetDescription(), GuiElementSize.Small, new VoidParameterCallback(onTargetFocus), task);
			layout.add(new GuiModifier(targetBtn, highPriorityColor, ColorModifierType.ContentColor));

			return layout;
		}

		private GuiGridLayout createTaskLayout(int layoutWidth, bool active)
		{
			GuiGridLayout layout = new GuiGridLayout(layoutWidth, GuiFlags.None);
			layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

			TaskManager primitiveTaskManager = TaskManager.CurrentInstance;
			int nTasks = primitiveTaskManager.getTaskCount();
			// The "no tasks" label appears only when the manager holds no tasks at all. If tasks
			// exist but none pass the filter below, the grid is left empty with no label.
			if (nTasks > 0)
			{
				for (int i = 0; i < nTasks; i++)
				{
					Task task = primitiveTaskManager.getTask(i);
					if (!TaskManager.CurrentInstance.isPendingDestruction(task))
					{
						// Tasks pending destruction are excluded from both grids.
						if ((task.getPerformerCount() == 0 && !active) || (task.getPerformerCount() > 0 && active))
						{
							layout.add(createTaskLayout(task));
						}
					}
				}
			}
			else
			{
				GuiLabel noTaskLabel = new GuiLabel(StringList.get("no_tasks"), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
				noTaskLabel.setTextColor(GuiSettings.Instance.TextColorDark);
				layout.add(noTaskLabel);
			}

			layout.setWidth(getTaskLayoutWidth());

			return layout;
		}

		/// <summary>
		/// With TasksPerRow 8, icon size s and margin m, this is 2·8·s·1.5 = 24s, plus (8·0.25m)·2
		/// = 4m, plus m·0.5·8 = 4m, giving 24s + 8m. Both grids use this width, including the
		/// 11-column pending grid.
		/// </summary>
		private float getTaskLayoutWidth()
		{
			return (2f * TasksPerRow) * GuiConstants.getIconSize(GuiElementSize.Small)*1.5f + 
				(TasksPerRow * getTaskOuterMargin()) * 2f+
				GuiConstants.getMargin() * 0.5f * TasksPerRow ;
		}

		private float getTaskOuterMargin()
		{
			return GuiConstants.getMargin() * 0.25f;
		}

		public void onPerformer(object obj)
		{
			// The panel is hidden first. The cast requires the parameter to be the Human passed in
			// createTaskLayout.
			setVisible(false);
			Human human = (Human)obj;
			Selection.CurrentInstance.select(human);
			GameCamera.CurrentInstance.focus(human.getPosition());
		}

		/// <summary>
		/// Selects and focuses the target entity if there is one. Otherwise it focuses the task's
		/// position and leaves the selection unchanged. The panel is hidden in both cases.
		/// </summary>
		public void onTargetFocus(object obj)
		{
			Task task = (Task)obj;
			PhysicalEntity entity = task.getTargetEntity();
			if (entity != null)
			{
				Selection.CurrentInstance.select(entity);
				GameCamera.CurrentInstance.focus(entity.getPosition());
			}
			else
			{
				GameCamera.CurrentInstance.focus(task.getPosition());
			}
			setVisible(false);
		}

		/// <summary>
		/// Cancels through the task manager, then asks GameGuiManager for a refresh so the
		/// cancelled task's cell can be dropped.
		/// </summary>
		public void onCancelTask(object obj)
		{
			Task task = (Task)obj;
			TaskManager.CurrentInstance.cancelTask(task);
			GameGuiManager.CurrentInstance.requestRefresh();
		}

		public override string getTitle()
		{
			return StringList.get("tasks");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Tasks);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelTasks;
		}

	}
}
