/*
 * Shows a modal limits window for one structure type, with one row for each resource or transport
 * limit it can produce. setVisible(true) builds the panel once from createLayout(), and
 * setVisible(false) or close() removes it, so isVisible() just reports whether a panel exists.
 * Limits are gathered from the structure's recipe outputs, its produced transports and its
 * produced resource. They are collected in a set, so a limit reached from several sources shows
 * only once.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {
public class GuiMiniLimitsPanel {
	public GuiMiniLimitsPanel(StructureType structureType) {
		mStructureType=structureType;
	}

	public void setVisible(bool visible) {
		if (visible) {
			// When a panel already exists it is kept, so no second panel is built.
			if (mPanel==null) {
				mPanel=Singleton<GuiManager>.Instance.createPanel(createLayout(),AlignmentFlags.None,GuiPanelFlags.Modal);
				mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
				mPanel.setCloseButtonColor(GuiSettings.Instance.ButtonIconColor);
			}
		} else {
			if (mPanel!=null) {
				Singleton<GuiManager>.Instance.removePanel(mPanel);
				mPanel=null;
			}
		}
	}

	public bool isVisible() {
		return (mPanel!=null);
	}

	private GuiLayout createLayout() {
		GuiGridLayout layout=new GuiGridLayout(-1,GuiFlags.None);
		GuiGridLayout twoLayout=new GuiGridLayout(2,GuiFlags.None);
		layout.setOuterMargin(0.0f);
		GuiLabel titleLabel=GuiUtil.createMenuTitle(StringList.get("limits"),GuiFlags.None);
		layout.add(titleLabel);
		GuiGridLayout rowLayout=new GuiGridLayout(-1,GuiFlags.AlignRight);
		rowLayout.setOuterMargin(0.0f);
		GuiButton helpButton=new GuiButton(GlobalResources.getIcon(Icon.Help),StringList.get("help"),GuiElementSize.Small,onHelp,0.0f,GuiFlags.None);
		rowLayout.add(new GuiModifier(helpButton,GuiSettings.Instance.ButtonIconColor,ColorModifierType.ContentColor));
		GuiButton closeButton=new GuiButton(Singleton<GuiManager>.Instance.getSkin().getTexture(SkinTexture.CloseWindow),null,GuiElementSize.Small,close,0.0f,GuiFlags.CancelSound);
		rowLayout.add(new GuiModifier(closeButton,GuiSettings.Instance.ButtonIconColor,ColorModifierType.ContentColor));
		layout.add(rowLayout);
		twoLayout.setBackground(SkinTexture.BoxLayout,BackgroundType.Mosaic);
		twoLayout.setOuterMargin(GuiConstants.getMargin());
		twoLayout.setInnerMargin(GuiConstants.getMargin());
		EntityTypeRef<Recipe>[] recipes=mStructureType.getRecipes();
		// A set, so a limit found through several recipes or sources is added only once.
		HashSet<Limit> addedLimits=new HashSet<Limit>();
		if (recipes!=null) {
			for (int j=0;j<recipes.Length;j++) {
				EntityAmounts outputs=recipes[j].Value.getOutputs();
				for (int k=0;k<outputs.getEntryCount();k++) {
					// Outputs that aren't a ResourceType are skipped.
					ResourceType resType=outputs.getEntry(k).getEntityType() as ResourceType;
					if (resType!=null) {
						Limit limit=TransientSingleton<LimitsManager>.CurrentInstance.findLimit(resType);
						if (limit!=null) {
							addedLimits.Add(limit);
						}
					}
				}
			}
		}
		EntityTypeRef<TransportType>[] producedTransports=mStructureType.getProducedTransports();
		if (producedTransports!=null) {
			for (int i=0;i<producedTransports.Length;i++) {
				Limit limit2=TransientSingleton<LimitsManager>.CurrentInstance.findLimit(producedTransports[i].Value);
				if (limit2!=null) {
					addedLimits.Add(limit2);
				}
			}
		}
		EntityAmount producedResource=mStructureType.getProducedResource();
		if (producedResource!=null) {
			Limit limit3=TransientSingleton<LimitsManager>.CurrentInstance.findLimit(producedResource.getResourceType());
			if (limit3!=null) {
				addedLimits.Add(limit3);
			}
		}
		foreach (Limit limit4 in addedLimits) {
			twoLayout.add(GuiLimitsPanel.createResourceLimitLayout(limit4));
		}
		// A spacer between the title and the buttons widens the header row to the grid's width,
		// which pushes the help and close buttons to the right.
		layout.insert(1,new GuiSpacing(twoLayout.getWidth()-layout.getWidth()-GuiConstants.getMargin()));
		GuiGridLayout fullLayout=new GuiGridLayout(1,GuiFlags.None);
		fullLayout.add(layout);
		fullLayout.add(twoLayout);
		return fullLayout;
	}

	private void onHelp() {
		TransientSingleton<GameGuiManager>.CurrentInstance.showHelpPanel("resource_limits");
	}

	/// <summary>
	/// Expects the Limit the row was built for as its tag; newValue becomes that limit's index.
	/// </summary>
	public static void onResourceLimitChanged(object tag,int newValue) {
		Limit limit=(Limit)tag;
		limit.setLimitIndex(newValue);
	}

	public void close() {
		if (mPanel!=null) {
			Singleton<GuiManager>.Instance.removePanel(mPanel);
			mPanel=null;
		}
	}

	private GuiPanel mPanel;
	private StructureType mStructureType;
}
}
