using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// State controller for credits on title screen.
	/// </summary>
	public class TitleStateCredits : TitleState
	{
		/// <summary>
		/// The speed.
		/// </summary>
		const float Speed = 30.0f;

		/// <summary>
		/// The position offset.
		/// </summary>
		Vector2 mOffset;

		/// <summary>
		/// The offset layout.
		/// </summary>
		GuiOffsetLayout mOffsetLayout;

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void init()
		{
			var rootLayout = new GuiGridLayout(1);

			//create layouts
			//	listLayout contains text labels
			//	rootLayout is the layout of the canvas, that contains the scrolling text
			var listLayout = new GuiGridLayout(1);

			//add title
			var titleLabel = new GuiLabel(StringList.get("credits_title"), GuiElementSize.VeryLarge, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			titleLabel.setTextColor(GuiSettings.Instance.TextColor);
			listLayout.add(titleLabel);

			var subtitleLabel = new GuiLabel(StringList.get("credits_subtitle"), GuiElementSize.Large, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			subtitleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			listLayout.add(subtitleLabel);
			
			addSpacing(listLayout);

			//add people
			addCategory(listLayout, "design_and_programming", "person_01");
			addCategory(listLayout, "art", "person_02");
			addSpacing (listLayout);
			addCategory(listLayout, "sound_and_music", "person_03");
			addCategory(listLayout, "3d_art", "person_04", "person_05", "person_06");
			addCategory(listLayout, "animation", "person_07");
			addCategory(listLayout, "ui_art", "person_08");
			addCategory(listLayout, "console_port", "person_09");
			addCategory(listLayout, "trailer_editor", "person_10");
			addSpacing(listLayout);
			addCategory(listLayout, "special_thanks", "person_11", "person_12", "person_13");

			//set initial offset so the text scrolls from the bottom
			mOffset = new Vector2(0, (listLayout.getHeight() + Screen.height) * 0.5f);
			mOffsetLayout = new GuiOffsetLayout(listLayout, mOffset);

			rootLayout.add(mOffsetLayout);

			//add panel
			GuiManager.Instance.createPanel(
				rootLayout,
				AlignmentFlags.None,
				GuiPanelFlags.NoBackground);
		}

		void addSpacing(GuiLayout layout)
		{
			// Spacing is one medium icon tall, so gaps scale with the GUI size.
			layout.add(new GuiSpacing(1, GuiConstants.getIconSize(GuiElementSize.Medium)));
		}

		void addCategory(GuiLayout layout, string categoryId, string personId)
		{
			// Wraps the single name in an array so both overloads share one code path.
			addCategory(layout, categoryId, new string[] { personId });
		}

		void addCategory(GuiLayout layout, string categoryId, params string[] peopleIds)
		{
			//print category
			var categoryLabel = new GuiLabel(StringList.get("credits_category_"+categoryId), GuiElementSize.Large, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			categoryLabel.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(categoryLabel);

			//print people
			foreach(var id in peopleIds)
			{
				var peopleLabel = new GuiLabel(StringList.get("credits_people_"+id), GuiElementSize.Large, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
				peopleLabel.setSkinFont(SkinFont.Title);
				peopleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
				layout.add(peopleLabel);
			}

			// A margin gap after each category separates it from the next heading.
			layout.add(new GuiSpacing(1, GuiConstants.getMargin()));
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		/// <param name="timeStep">Simulation step time.</param>
		public override void update (float timeStep)
		{
			// Speed is tuned for a 1080 px screen and scaled to the real height, so scrolling
			// takes the same share of the screen per second at any resolution; at 2160 px it moves
			// 60 px per second.
			mOffset.y -= timeStep * Speed * Screen.height / 1080.0f;

			//if the text finishes scrolling up, start at bottom again
			if(mOffset.y < -(mOffsetLayout.getHeight() + Screen.height) * 0.5f)
			{
				mOffset.y = (mOffsetLayout.getHeight() + Screen.height) * 0.5f;
			}

			// The offset is copied into the layout every frame, because mOffset is a struct field
			// that the layout does not track.
			mOffsetLayout.setOffset(mOffset);
		}

		public override void onGui()
		{
			//user input: any key or click
			if(Event.current.type == EventType.KeyDown)
			{
				onBack();
			}
			else if(Event.current.type == EventType.MouseDown)
			{
				onBack();
			}
		}

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void destroy()
		{
			GuiManager.Instance.clear();
		}

		/// <summary>
		/// Callback for the back button.
		/// </summary>
		public void onBack()
		{
			setState(new TitleStateMain());
		}
	}
}
