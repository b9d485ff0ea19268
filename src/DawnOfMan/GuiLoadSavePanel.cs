/*
 * Shows a modal list of savegames for loading or saving, with a screenshot, scenario, date,
 * playtime and population for each entry and a delete icon on each save row. init() builds one row
 * per file from SavegameManager, loads metadata and screenshots for the first five itself, and
 * starts a background thread for the rest. That thread hands each entry to update() through
 * mPendingTextureLoad and waits until update() has applied it. Choosing, deleting or cancelling
 * removes the panel and opens a dialog; its callbacks either report a filename through the
 * selected callback or set mRecreatePanel so the next update() rebuilds the list.
 */
using UnityEngine;
using MeldeMex;
using System.Collections.Generic;
using System.Threading;
using System;
using System.IO;

namespace DawnOfMan {
public class GuiLoadSavePanel {
	public GuiLoadSavePanel(LoadSaveMode mode, VoidParameterCallback onSelectedCallback, VoidCallback onBackCallback) {
		mMode=mode;
		mOnSelectedCallback=onSelectedCallback;
		mOnBackCallback=onBackCallback;
	}

	/// <summary>
	/// Holds one savegame row: its file, a 16×9 black placeholder texture and, once loadMetadata()
	/// runs, its metadata. setControls() must come before loadMetadata() and loadData(), since both
	/// write to the row's controls.
	/// </summary>
	private class LoadEntry {
		public LoadEntry(string filename) {
			mSavesFolder=Util.getFilesFolder()+"/Saves";
			mFilename=filename;
			mName=Path.GetFileNameWithoutExtension(filename);
			// Only the displayed name is cut to 20 characters. The filename stays whole, and
			// entryExists() compares against it.
			if (mName.Length>20) {
				mName=mName.Substring(0,20);
			}
			mMetadata=null;
			// Read here so the description can show a date before any metadata is loaded.
			mDate=File.GetLastWriteTime(mSavesFolder+"/"+filename);
			// Black placeholder, shown until loadData() replaces its contents with the saved
			// screenshot.
			mTexture=new Texture2D(16,9,TextureFormat.RGB24,false,true);
			Color[] colors=new Color[mTexture.width*mTexture.height];
			for (int i=0;i<colors.Length;i++) {
				colors[i]=Color.black;
			}
			mTexture.SetPixels(colors);
			mTexture.Apply();
		}

		public void destroy() {
			GameObject.Destroy(mTexture);
		}

		public string getFilename() {
			return mFilename;
		}

		public string getName() {
			return mName;
		}

		public SerializableData getScreenshot() {
			if (mMetadata!=null) {
				return mMetadata.Screenshot;
			}
			return null;
		}

		/// <summary>
		/// Rows start disabled in addEntry, and only metadata that reports valid enables the row;
		/// otherwise it stays disabled with an old-save tooltip. For entries past the first five
		/// this runs on the loader thread.
		/// </summary>
		public void loadMetadata() {
			mMetadata=new SavegameMetadata();
			mMetadata.load(mSavesFolder+"/"+mFilename);
			if (mMetadata.isValid()) {
				mModifier.setEnabled(true);
			} else {
				mButton.setTooltip("Old savegame");
			}
		}

		/// <summary>
		/// Needs loadMetadata() first because it reads mMetadata.Screenshot; it refills the
		/// placeholder texture and rewrites both labels from the loaded metadata.
		/// </summary>
		public void loadData() {
			ImageConversion.LoadImage(mTexture,mMetadata.Screenshot.getData());
			mTexture.Apply();
			mSubtitleLabel.setText(getSubtitle());
			mLabel.setText(getDescription());
		}

		public string getTitle() {
			return mName;
		}

		public string getSubtitle() {
			if (mMetadata!=null) {
				return StringList.get("scenario_"+mMetadata.ScenarioId);
			}
			return string.Empty;
		}

		public string getDescription() {
			if (mMetadata!=null) {
				string era=StringList.get("era_"+Util.camelCaseToLowerCase(mMetadata.Era.ToString()));
				// Example: GameTime 3725.9 truncates to 3725 s, which gives 1 hour and 2 minutes,
				// shown as 1:02.
				int playtimeSec=(int)mMetadata.GameTime;
				int playHours=playtimeSec/3600;
				int playMins=playtimeSec%3600/60;
				return mDate.ToString("d MMM HH:mm")+" - "+StringList.get("playtime")+" "+playHours+":"+playMins.ToString("D2")+"\n"+
					StringList.get("save_panel_population")+StringList.get("colon")+mMetadata.Population+" - "+era;
			}
			// Without metadata only the file's write time is shown, including seconds.
			return mDate.ToString("d MMM HH:mm:ss");
		}

		public Texture2D getTexture() {
			return mTexture;
		}

		public void setControls(GuiModifier modifier, GuiButton button, GuiLabel label, GuiLabel subtitleLabel) {
			mButton=button;
			mModifier=modifier;
			mSubtitleLabel=subtitleLabel;
			mLabel=label;
		}

		private GuiModifier mModifier;
		private GuiButton mButton;
		private GuiLabel mSubtitleLabel;
		private GuiLabel mLabel;
		private string mSavesFolder;
		private string mFilename;
		private string mName;
		private Texture2D mTexture;
		private SavegameMetadata mMetadata;
		private DateTime mDate;
	}

	/// <summary>
	/// Holds one button per save row, so onSaveSelected can tell a click on a delete icon from a
	/// click on the row button underneath it.
	/// </summary>
	private List<GuiButton> mDeleteButtons=new List<GuiButton>();
	private GuiSaveNameDialog mSaveNameDialog;
	private GuiConfirmDialog mConfirmDialog;
	private VoidParameterCallback mOnSelectedCallback;
	private VoidCallback mOnBackCallback;
	private LoadSaveMode mMode;
	private LoadEntry[] mEntries;
	/// <summary>
	/// Handoff slot: the loader thread sets it after loading metadata, and update() applies the
	/// entry and clears the slot, which lets the thread move on.
	/// </summary>
	private LoadEntry mPendingTextureLoad;
	private string mSelectedSave;
	/// <summary>
	/// Set by dialog callbacks; update() then calls init() to rebuild the list.
	/// </summary>
	private bool mRecreatePanel;
	/// <summary>
	/// Cleared to make the loader thread stop after its current entry.
	/// </summary>
	private bool mRunLoadThread;
	private Vector2 mScrollLayoutSize;
	private GuiPanel mPanel;
	/// <summary>
	/// Tag of the new-save row, which onSaveSelected tells apart from real filenames.
	/// </summary>
	private const string NewSave="[NEWSAVE]";
	private const int PreloadedSaves=5;
	private const float EntryMargin=4.0f;
	private const float EntryInnerMargin=16.0f;
	private const float ScreenshotHeight=108.0f;
	private const float EntryHeight=140.0f;
	private const int EntryCount=5;

	public void init() {
		mSelectedSave=null;
		mScrollLayoutSize=GuiConstants.getAdjustedSize(new Vector2(1160,716));

		// In Save mode hardcore files are left out of the list; see filterFiles.
		string[] filenames=filterFiles(Singleton<SavegameManager>.Instance.getFiles());
		GuiGridLayout fullLayout=new GuiGridLayout(1,GuiFlags.None);
		fullLayout.setInnerMargin(0.0f);
		Vector2 entrySize=new Vector2(getEntryWidth(),GuiConstants.getAdjustedSize(EntryHeight));
		GuiGridLayout rowsLayout=new GuiGridLayout(1,GuiFlags.None);
		rowsLayout.setOuterMargin(0.0f);
		rowsLayout.setInnerMargin(GuiConstants.getAdjustedSize(EntryMargin));
		if (filenames!=null) {
			mEntries=new LoadEntry[filenames.Length];
			for (int i=0;i<filenames.Length;i++) {
				mEntries[i]=new LoadEntry(filenames[i]);
			}
		} else {
			mEntries=new LoadEntry[0];
		}
		// In Save mode a new-save row without a LoadEntry comes first; it has no delete icon and
		// is never disabled.
		if (mMode==LoadSaveMode.Save) {
			addEntry(null,StringList.get("new_save"),string.Empty,string.Empty,NewSave,Constants.getBlackTexture(),entrySize,rowsLayout,(mEntries.Length==0));
		}
		mDeleteButtons.Clear();
		if (mEntries.Length>0) {
			for (int i=0;i<mEntries.Length;i++) {
				LoadEntry entry=mEntries[i];
				addEntry(entry,entry.getTitle(),entry.getSubtitle(),entry.getDescription(),entry.getFilename(),entry.getTexture(),entrySize,rowsLayout,(i==mEntries.Length-1));
			}
		} else {
			// With no saves, a spacer one pixel high keeps the scroll content at the entry width.
			rowsLayout.add(new GuiSpacing(getEntryWidth(),1.0f));
		}

		string title=(mMode==LoadSaveMode.Load)?StringList.get("menu_load"):StringList.get("menu_save");
		fullLayout.add(GuiUtil.createMenuTitle(title,GuiFlags.None));
		fullLayout.add(new GuiSpacing(1,GuiConstants.getMargin()));
		GuiGridLayout rowsPanelLayout=new GuiGridLayout(1,GuiFlags.Background);
		rowsPanelLayout.setOuterMargin(GuiConstants.getMargin());
		rowsPanelLayout.add(new GuiScrollLayout(rowsLayout,mScrollLayoutSize.y,GuiFlags.None));
		fullLayout.add(rowsPanelLayout);
		fullLayout.add(new GuiSpacing(1.0f,GuiConstants.getMargin()*2.0f));
		fullLayout.add(GuiUtil.createBackButton(onBack,GuiFlags.None));

		mPanel=Singleton<GuiManager>.Instance.createPanel(fullLayout,AlignmentFlags.None,GuiPanelFlags.Modal);
		mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft,SkinTexture.BoxPanelDetailRight);
		// The first PreloadedSaves entries load here on the calling thread, after the panel
		// exists; loadThread starts at that index for the rest.
		for (int i=0;i<PreloadedSaves&&i<mEntries.Length;i++) {
			LoadEntry entry=mEntries[i];
			entry.loadMetadata();
			entry.loadData();
		}
		// Each init(), including rebuilds started from update(), starts a new loader thread.
		Thread thread=new Thread(loadThread);
		thread.Start();
	}

	private string[] filterFiles(string[] files) {
		if (files!=null) {
			// Only in Save mode are filenames containing "hardcore" dropped; Load mode keeps every
			// file, and null input returns null.
			string filterByText=(mMode==LoadSaveMode.Save)?"hardcore":null;
			List<string> filtered=new List<string>();
			foreach (string filename in files) {
				bool filter=false;
				if (filterByText!=null) {
					filter=filename.Contains(filterByText);
				}
				if (!filter) {
					filtered.Add(filename);
				}
			}
			return filtered.ToArray();
		}
		return null;
	}

	private void addEntry(LoadEntry loadEntry,string title,string subtitle,string description,string filename,Texture2D texture,Vector2 size,GuiLayout rowsLayout,bool lastEntry) {
		GuiFrameLayout entryLayout=new GuiFrameLayout(GuiFlags.None);
		entryLayout.setMargin(0.0f);

		GuiGridLayout buttonLayout=new GuiGridLayout(-1,GuiFlags.None);
		buttonLayout.setOuterMargin(0.0f);
		GuiButton button=new GuiButton(string.Empty,GuiElementSize.Medium,onSaveSelected,filename,0.0f,GuiFlags.None);
		button.setSize(GuiConstants.getAdjustedSize(728.0f),size.y);
		button.setBackground(Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.LoadButton));
		button.setHoverBackground(Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.LoadButtonHover));
		button.setActiveBackground(Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.LoadButtonActive));
		buttonLayout.add(button);
		buttonLayout.add(new GuiSpacing(1,1));
		entryLayout.add(buttonLayout);

		GuiGridLayout internalLayout=new GuiGridLayout(-1,GuiFlags.None);
		internalLayout.setInnerMargin(GuiConstants.getMargin()*2.0f);
		internalLayout.setOuterMargin(GuiConstants.getAdjustedSize(EntryInnerMargin));
		internalLayout.setSize(size);

		float imageHeight=GuiConstants.getAdjustedSize(ScreenshotHeight);
		// Width is height times 16/9, since EntryInnerMargin is 16. An adjusted height of 108
		// gives 192, the same ratio as the 16×9 placeholder texture.
		float imageWidth=imageHeight*EntryInnerMargin/9.0f;
		const float imageMargin=1.0f;
		float imageContourHeight=imageHeight-imageMargin*2;
		float imageContourWidth=imageWidth-imageMargin*2;
		GuiFrameLayout contorno=new GuiFrameLayout(GuiFlags.None);
		contorno.setMargin(imageMargin);
		contorno.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame),BackgroundType.Mosaic);
		GuiImage image=new GuiImage(texture,imageContourWidth,imageContourHeight,GuiFlags.None);
		image.setScaleMode(ScaleMode.ScaleAndCrop);
		contorno.add(image);
		internalLayout.add(contorno);

		// Label width is what remains of the row button after the screenshot, the delete icon slot
		// and the layout margins are taken out.
		float maxWidth=button.getWidth()-image.getWidth()-GuiConstants.getIconSize(GuiElementSize.Small)-internalLayout.getInnerMargin()*2-internalLayout.getOuterMargin()*2.0f;
		GuiGridLayout labelsLayout=new GuiGridLayout(1,GuiFlags.None);
		labelsLayout.setOuterMargin(0.0f);
		labelsLayout.setInnerMargin(GuiConstants.getMargin()*0.25f);
		GuiLabel subtitleLabel=new GuiLabel(subtitle,GuiElementSize.Small,GuiFlags.AutoHeight,maxWidth);
		subtitleLabel.setSkinFont(SkinFont.Normal);
		subtitleLabel.setTextColor(GuiSettings.Instance.TextColor);
		GuiLabel label=new GuiLabel(description,GuiElementSize.Small,GuiFlags.None,float.MaxValue);
		label.setSkinFont(SkinFont.Normal);
		label.setSize(maxWidth,size.y*0.325f);
		label.setTextColor(GuiSettings.Instance.TextColorDark);
		labelsLayout.add(GuiUtil.createMenuSubtitle(title,GuiFlags.None));
		labelsLayout.add(subtitleLabel);
		labelsLayout.add(label);
		internalLayout.add(labelsLayout);

		if (loadEntry!=null) {
			GuiButton deleteButton=new GuiButton(GlobalResources.getIcon(Icon.DeleteSave),string.Empty,GuiElementSize.Small,onDelete,filename,0.0f,GuiFlags.None);
			mDeleteButtons.Add(deleteButton);
			internalLayout.add(new GuiModifier(deleteButton,GuiSettings.Instance.ButtonIconColor,ColorModifierType.ContentColor));
		} else {
			// Rows without a LoadEntry get an empty slot the size of an icon, so their labels line
			// up with rows that have a delete icon.
			float sizeA=GuiConstants.getIconSize(GuiElementSize.Small);
			internalLayout.add(new GuiSpacing(sizeA,sizeA));
		}
		entryLayout.add(internalLayout);

		GuiModifier modifier=new GuiModifier(entryLayout);
		rowsLayout.add(modifier);
		// Save rows stay disabled until loadMetadata() finds valid metadata.
		if (loadEntry!=null) {
			modifier.setEnabled(false);
			loadEntry.setControls(modifier,button,label,subtitleLabel);
		}
	}

	public void update(float timeStep) {
		// Applies the entry the loader thread handed over, then clears the slot so the thread goes
		// on to the next one.
		if (mPendingTextureLoad!=null) {
			mPendingTextureLoad.loadData();
			mPendingTextureLoad=null;
		}
		if (mRecreatePanel) {
			mRecreatePanel=false;
			init();
		}
	}

	private float getEntryWidth() {
		return mScrollLayoutSize.x*0.6f;
	}

	public void loadThread() {
		mRunLoadThread=true;
		try {
			// Starts after the preloaded entries and stops early once mRunLoadThread is cleared.
			for (int i=PreloadedSaves;mRunLoadThread&&i<mEntries.Length;i++) {
				LoadEntry entry=mEntries[i];
				entry.loadMetadata();
				mPendingTextureLoad=entry;
				// Waits for update() to apply the entry; it stops waiting once mPanel is null and
				// then moves on.
				while (mPendingTextureLoad!=null&&mPanel!=null) {
					Thread.Sleep(TimeSpan.FromMilliseconds(1.0));
				}
			}
			Debug.Log("Load thread ended");
		} catch (Exception e) {
			Debug.LogError(e.Message+"\n"+e.StackTrace);
		}
	}

	private void onSaveSelected(object tag) {
		mSelectedSave=(string)tag;
		// Any click on a row ends background loading.
		mRunLoadThread=false;
		// Delete icons sit inside the row button, so a click on one also lands here; the mouse
		// position decides which action runs.
		if (isOverlappingDeleteButton(Event.current.mousePosition)) {
			onDelete(tag);
			return;
		}
		if (mMode==LoadSaveMode.Save) {
			string filenameResult=null;
			if (mSelectedSave==NewSave) {
				filenameResult=StringList.get("new_save");
				removePanel();
			} else {
				filenameResult=Path.GetFileNameWithoutExtension(mSelectedSave);
				removePanel();
			}
			// The name dialog is prefilled with the new-save text or with the existing file's
			// name, and its result goes to onNameChosen.
			mSaveNameDialog=new GuiSaveNameDialog(filenameResult,onNameChosen,onCancelSave,null,null);
		} else {
			// Load mode reports the entry filename straight away.
			onConfirmSelected();
		}
	}

	private void removePanel() {
		if (mPanel!=null) {
			Singleton<GuiManager>.Instance.removePanel(mPanel);
			mPanel=null;
		}
	}

	/// <summary>
	/// Closes any open dialog, removes the panel, calls the back callback, frees every entry
	/// texture and stops the loader thread.
	/// </summary>
	public void close() {
		if (mConfirmDialog!=null) {
			mConfirmDialog.close();
			mConfirmDialog=null;
		}
		if (mSaveNameDialog!=null) {
			mSaveNameDialog.close();
			mSaveNameDialog=null;
		}
		removePanel();
		mOnBackCallback();
		if (mEntries!=null) {
			for (int i=0;i<mEntries.Length;i++) {
				mEntries[i].destroy();
			}
		}
		mEntries=null;
		mRunLoadThread=false;
	}

	private bool isOverlappingDeleteButton(Vector2 position) {
		for (int i=0;i<mDeleteButtons.Count;i++) {
			if (mDeleteButtons[i].contains(position)) {
				return true;
			}
		}
		return false;
	}

	private void onNameChosen(object parameter) {
		string text=(string)parameter;
		// The chosen name gets ".sav" added. Only the bare name is checked against the entry
		// filenames without extension.
		mSelectedSave=text+".sav";
		mSaveNameDialog=null;
		// An existing name first asks whether to overwrite; otherwise the save is reported
		// directly.
		if (entryExists(text)) {
			mConfirmDialog=new GuiConfirmDialog(StringList.get("confirm_save",Path.GetFileNameWithoutExtension(mSelectedSave)),onConfirmSelected,onCancelSave,null);
		} else {
			onConfirmSelected();
		}
	}

	/// <summary>
	/// In Save mode mSelectedSave is the typed name plus .sav, and in Load mode it is the entry
	/// filename.
	/// </summary>
	private void onConfirmSelected() {
		mOnSelectedCallback(mSelectedSave);
		removePanel();
	}

	/// <summary>
	/// Sets mRecreatePanel so the next update() rebuilds the list through init().
	/// </summary>
	private void onCancelSave() {
		mConfirmDialog=null;
		mSaveNameDialog=null;
		if (mPanel!=null) {
			Singleton<GuiManager>.Instance.removePanel(mPanel);
		}
		mRecreatePanel=true;
	}

	/// <summary>
	/// The list is removed while the confirm dialog is open. Both answers set mRecreatePanel so
	/// update() rebuilds it; a confirm deletes the file first.
	/// </summary>
	private void onDelete(object tag) {
		mSelectedSave=(string)tag;
		Singleton<GuiManager>.Instance.removePanel(mPanel);
		mPanel=null;
		mConfirmDialog=new GuiConfirmDialog(StringList.get("confirm_delete",Path.GetFileNameWithoutExtension(mSelectedSave)),onConfirmDelete,onCancelDelete,null);
	}

	private void onConfirmDelete() {
		Singleton<SavegameManager>.Instance.deleteSave(mSelectedSave);
		mRecreatePanel=true;
	}

	private void onCancelDelete() {
		mRecreatePanel=true;
	}

	private void onBack() {
		close();
	}

	private bool entryExists(string name) {
		for (int i=0;i<mEntries.Length;i++) {
			// Example: the name camp matches the entry file camp.sav.
			if (Path.GetFileNameWithoutExtension(mEntries[i].getFilename())==name) {
				return true;
			}
		}
		return false;
	}

}
}
