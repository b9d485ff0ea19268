using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// State controller for loading on title screen.
	/// </summary>
	public class TitleStateLoad : TitleState
	{
		GuiLoadSavePanel mGuiSaveLoadPanel;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DawnOfMan.TitleStateLoad"/> class.
		/// </summary>
		public TitleStateLoad()
		{
			// Created in the constructor rather than init, so the panel and its callbacks exist
			// before init runs its setup.
			mGuiSaveLoadPanel = new GuiLoadSavePanel(LoadSaveMode.Load, onLoadGame, onBack);
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void init()
		{
			mGuiSaveLoadPanel.init ();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		/// <param name="timeStep">Simulation step time.</param>
		public override void update(float timeStep)
		{
			mGuiSaveLoadPanel.update (timeStep);
		}

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void destroy()
		{
			// The reference is dropped before the GUI is cleared, so callbacks from this state no
			// longer reach the panel.
			mGuiSaveLoadPanel = null;
			GuiManager.Instance.clear();
		}

		/// <summary>
		/// Callback for the load button.
		/// </summary>
		/// <param name="tag">Savegame file path in the tag.</param>
		public void onLoadGame(object tag)
		{
			// The tag is cast directly to a string, so the panel has to pass the save file path as
			// a string.
			string path = (string)tag;
			setState(new TitleStateStartGame(new GameParameters(path)));;
		}
		
		/// <summary>
		/// Callback for the back button.
		/// </summary>
		public void onBack()
		{
			setState(new TitleStateMain());;
		}

		/// <summary>
		/// Callback for the quit button.
		/// </summary>
		public void onQuit()
		{
			Util.quitApplication();
		}
	}
}
