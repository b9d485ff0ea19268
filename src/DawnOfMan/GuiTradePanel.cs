/*
 * Modal dialog for trading with a Trader. init clones the trader's products and the settlement's
 * products into two stock lists, starts two empty trade lists, builds the layout, opens a modal
 * panel and pauses time. Each product click moves units between a stock list and its matching
 * trade list and then rebuilds the whole layout. OK sends both trade lists to
 * SettlementManager.performTrade. Closing clears the lists and unpauses time.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
public class GuiTradePanel
{
	/// <summary>
	/// Upper limit on the units one shift-click moves.
	/// </summary>
	const int BulkAmount = 10;

	/// <summary>
	/// Four working lists: stock and offer for each side. Every click moves units inside a stock
	/// and trade pair, so the total for each side stays the same while the dialog is open.
	/// </summary>
	private EntityAmounts mTraderStock;
	private EntityAmounts mTraderTrade;
	private EntityAmounts mSettlementTrade;
	private EntityAmounts mSettlementStock;
	/// <summary>
	/// Scroll layouts are kept between rebuilds and passed back into createProductsLayout, which
	/// reuses them.
	/// </summary>
	private GuiScrollLayout mTraderStockLayout;
	private GuiScrollLayout mTraderTradeLayout;
	private GuiScrollLayout mSettlementStockLayout;
	private GuiScrollLayout mSettlementTradeLayout;
	private Trader mTrader;
	private GuiGridLayout mMainLayout;
	private GuiPanel mPanel;

	public GuiTradePanel()
	{
	}

	public void init(Trader trader, EntityAmounts settlementProducts)
	{
		mTrader = trader;
		mMainLayout = new GuiGridLayout(1, GuiFlags.None);

		// Cloning lets the dialog move items freely without touching the trader's own list until
		// performTrade runs.
		mTraderStock = trader.getTradeProducts().clone();
		mTraderTrade = new EntityAmounts();

		mSettlementStock = settlementProducts.clone();
		mSettlementTrade = new EntityAmounts();

		// The layout is filled before createPanel, which receives mMainLayout.
		refreshLayout();

		mPanel = Singleton<GuiManager>.Instance.createPanel(mMainLayout, StringList.get("trade"), AlignmentFlags.None, GuiPanelFlags.CloseButton | GuiPanelFlags.Modal);
		mPanel.setOnCloseCallback(onClose);
		mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
		mPanel.setCloseButtonColor(GuiSettings.Instance.ButtonIconColor);

		// Paired with unpause in onClose.
		TransientSingleton<TimeManager>.CurrentInstance.realPause();
	}

	private void refreshLayout()
	{
		// Clears the main layout and adds every element again; each click goes through here.
		mMainLayout.clear();

		Color color = GuiSettings.Instance.TextColor;

		mMainLayout.add(new GuiModifier(new GuiLabel(mTrader.getIcon(), mTrader.getName(), GuiElementSize.Medium, GuiFlags.AutoSize), color, ColorModifierType.Color));

		// The commission line uses a string key built from the commission enum name converted to
		// lower case.
		String commissionText = StringList.get("trade_commission") + StringList.get("colon") + StringList.get("commission_" + Util.camelCaseToLowerCase(mTrader.getCommission().ToString()));
		mMainLayout.add(new GuiModifier(new GuiLabel(commissionText, GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue), color, ColorModifierType.Color));

		this.addTitle(mMainLayout, "trader_stock");
		this.mTraderStockLayout = this.createProductsLayout(this.mTraderStock, onTraderStockClick, this.mTraderStockLayout);
		mMainLayout.add(this.mTraderStockLayout);

		this.addTitle(mMainLayout, "trader_trade");
		this.mTraderTradeLayout = this.createProductsLayout(this.mTraderTrade, onTraderTradeClick, this.mTraderTradeLayout);
		mMainLayout.add(this.mTraderTradeLayout);

		// The trader's side is scaled by the commission and the settlement's side by 0. Items
		// worth 20 at a commission of 0.25 give 25, so the settlement must offer at least 25.
		int traderValue = this.calculateTradeValue(this.mTraderTrade, this.mTrader.getCommissionValue());
		String traderValueText = StringList.get("trade_value") + StringList.get("colon") + traderValue;
		mMainLayout.add(this.createTradeValueLabel(traderValueText, StringList.get("trade_including_commission")));

		this.addTitle(mMainLayout, "settlement_trade");
		this.mSettlementTradeLayout = this.createProductsLayout(this.mSettlementTrade, onSettlementTradeClick, this.mSettlementTradeLayout);
		mMainLayout.add(this.mSettlementTradeLayout);

		int settlementValue = this.calculateTradeValue(this.mSettlementTrade, 0.0f);
		mMainLayout.add(this.createTradeValueLabel(StringList.get("trade_value") + StringList.get("colon") + settlementValue));

		this.addTitle(mMainLayout, "settlement_stock");
		this.mSettlementStockLayout = this.createProductsLayout(this.mSettlementStock, onSettlementStockClick, this.mSettlementStockLayout);
		mMainLayout.add(this.mSettlementStockLayout);

		mMainLayout.add(new GuiSpacing(1, GuiConstants.getMargin()));

		GuiButton okButton = new GuiButton(StringList.get("ok"), GuiElementSize.Medium, onOk, 0.0f, GuiFlags.CenterHorizontally);
		// The flag given to the OK button's modifier is true only when both sides are worth more
		// than 0 and the trader's value, with commission, does not exceed the settlement's.
		GuiModifier okModifier = new GuiModifier(okButton, traderValue > 0 && settlementValue > 0 && traderValue <= settlementValue);
		okModifier.setColor(color);
		okModifier.setColorModifierType(ColorModifierType.ContentColor);
		mMainLayout.add(okModifier);
	}

	GuiLabel createTradeValueLabel(String text, String tooltip = null, GuiElementSize size = GuiElementSize.Medium)
	{
		Color color = GuiSettings.Instance.TextColor;
		GuiLabel label = new GuiLabel(text, size, GuiFlags.AutoSize | GuiFlags.CenterHorizontally, float.MaxValue);
		label.setTextColor(color);
		if (label != null) label.setTooltip(tooltip);
		return label;
	}

	private void addTitle(GuiGridLayout mainLayout, String id)
	{
		GuiLabel titleLabel = new GuiLabel(StringList.get(id), GuiElementSize.Medium, GuiFlags.CenterHorizontally | GuiFlags.CenterVertically, float.MaxValue);
		titleLabel.setTextColor(GuiSettings.Instance.TextColorBright);
		mainLayout.add(titleLabel);
	}

	/// <summary>
	/// Builds a six-column grid, matching the six product widths in getLayoutWidth. If
	/// previousScrollLayout is null it creates a new scroll layout; otherwise it puts the new grid
	/// into the existing one.
	/// </summary>
	private GuiScrollLayout createProductsLayout(EntityAmounts amounts, VoidParameterCallback callback, GuiScrollLayout previousScrollLayout)
	{
		GuiGridLayout productsLayout = new GuiGridLayout(6, GuiFlags.Background);
		productsLayout.setOuterMargin(GuiConstants.getMargin());
		productsLayout.setInnerMargin(0);

		int productCount = amounts.getEntryCount();
		// An empty list shows a "no items" label instead of products.
		if(productCount > 0)
		{
			for(int i = 0; i < productCount; ++i)
			{
				productsLayout.add(createProductLayout(amounts.getEntry(i), callback));
			}
		}
		else
		{
			GuiLabel noItemsLabel = new GuiLabel(StringList.get("no_items"), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
			noItemsLabel.setTextColor(GuiSettings.Instance.TextColorDark);

			productsLayout.add(noItemsLabel);
		}

		productsLayout.setWidth(getLayoutWidth());
		float layoutHeight = getLayoutHeight();
		// Short or empty grids are stretched to the scroll height so each box keeps the same size.
		if(productsLayout.getHeight() < layoutHeight)
		{
			productsLayout.setHeight(layoutHeight);
		}

		if(previousScrollLayout == null)
		{
			previousScrollLayout = new GuiScrollLayout(productsLayout, layoutHeight, GuiFlags.None);
		}
		else
		{
			previousScrollLayout.setElement(productsLayout);
		}

		return previousScrollLayout;
	}

	private GuiLayout createProductLayout(EntityAmount amount, VoidParameterCallback callback)
	{
		EntityType entityType = amount.getEntityType();

		GuiGridLayout productLayout = new GuiGridLayout(-1, GuiFlags.None);

		float productWidth = this.getProductWidth();
		float innerMargin = GuiConstants.getMargin();

		productLayout.setOuterMargin(0);
		productLayout.setInnerMargin(innerMargin);

		// The tooltip shows the per-unit value from getTradeValue, so it reflects the era rule
		// used in the totals.
		GuiButton buttonIllustration = new GuiButton(entityType.getIcon(),
			StringList.get("tooltip_resource_trade", entityType.getName(), this.getTradeValue(entityType).ToString()),
			GuiElementSize.VerySmall, callback, entityType, 0.0f, GuiFlags.None);

		GuiLabel amountLabel = new GuiLabel(amount.getAmount().ToString(), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
		amountLabel.setTextColor(GuiSettings.Instance.TextColor);
		// The amount label takes the rest of the product cell after the icon and margin.
		amountLabel.setWidth(productWidth - buttonIllustration.getWidth() - innerMargin);

		// Only animal entries are tinted, on both their icon and amount; other products keep their
		// own colours.
		if(amount.getEntityType() is AnimalType)
		{
			productLayout.add(new GuiModifier(buttonIllustration, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
			productLayout.add(new GuiModifier(amountLabel, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
		}
		else
		{
			productLayout.add(buttonIllustration);
			productLayout.add(amountLabel);
		}

		return productLayout;
	}

	private void onOk()
	{
		// The trade runs first, then the panel is removed and the trader is told the trade is
		// done.
		TransientSingleton<SettlementManager>.CurrentInstance.performTrade(this.mTrader, this.mTraderTrade, this.mSettlementTrade);
		Singleton<GuiManager>.Instance.removePanel(this.mPanel);
		this.mTrader.onTradeCompleted();
	}

	private void onTraderStockClick(object tag)
	{
		EntityType entityType = (EntityType)tag;
		// Shift moves the held amount up to BulkAmount: a stock of 7 moves 7, a stock of 25 moves
		// 10. Without shift one unit moves. The other three click handlers follow the same rule
		// between their own pair of lists.
		int amount = this.isShiftHeld() ? Mathf.Min(this. mTraderStock.getAmount(entityType), GuiTradePanel.BulkAmount) : 1;
		this.mTraderStock.remove(entityType, amount);
		this.mTraderTrade.add(entityType, amount);
		this.refreshLayout();
	}

	private void onTraderTradeClick(object tag)
	{
		EntityType entityType = (EntityType)tag;
		int amount = this.isShiftHeld() ? Mathf.Min(this.mTraderTrade.getAmount(entityType), GuiTradePanel.BulkAmount) : 1;
		this.mTraderTrade.remove(entityType, amount);
		this.mTraderStock.add(entityType, amount);
		this.refreshLayout();
	}

	private void onSettlementStockClick(object tag)
	{
		EntityType entityType = (EntityType)tag;
		int amount = this.isShiftHeld() ? Mathf.Min(this.mSettlementStock.getAmount(entityType), GuiTradePanel.BulkAmount) : 1;
		this.mSettlementStock.remove(entityType, amount);
		this.mSettlementTrade.add(entityType, amount);
		this.refreshLayout();
	}

	private void onSettlementTradeClick(object tag)
	{
		EntityType entityType = (EntityType)tag;
		int amount = this.isShiftHeld() ? Mathf.Min(this.mSettlementTrade.getAmount(entityType), GuiTradePanel.BulkAmount) : 1;
		this.mSettlementTrade.remove(entityType, amount);
		this.mSettlementStock.add(entityType, amount);
		this.refreshLayout();
	}

	private void onClose()
	{
		this.clear();
		TransientSingleton<TimeManager>.CurrentInstance.unpause();
	}

	/// <summary>
	/// Nulling mPanel makes isVisible return false.
	/// </summary>
	private void clear()
	{
		this.mPanel = null;
		this.mTraderStock = null;
		this.mTraderTrade = null;
		this.mSettlementTrade = null;
		this.mSettlementStock = null;
	}

	/// <summary>
	/// Only hiding does anything; passing true leaves the dialog as it is.
	/// </summary>
	public void setVisible(bool visible)
	{
		if(!visible && this.mPanel != null)
		{
			Singleton<GuiManager>.Instance.removePanel(this.mPanel);
		}
	}

	private float getProductWidth()
	{
		// A product cell is a tenth of the screen height, 108 at 1080.
		return Screen.height * 0.1f;
	}

	private float getLayoutWidth()
	{
		return this.getProductWidth() * 6 + GuiConstants.getMargin();
	}

	private float getLayoutHeight()
	{
		// Three rows of very small icons with a margin on each row, plus one margin.
		return (GuiConstants.getMargin() + GuiConstants.getIconSize(GuiElementSize.VerySmall)) * 3 + GuiConstants.getMargin();
	}

	public bool isVisible()
	{
		return this.mPanel != null;
	}

	public bool isShiftHeld()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	/// <summary>
	/// Adds per-unit value times amount for each entry, then scales once by (1 + commission) and
	/// rounds. Three items worth 5 and two worth 4 make 23; a commission of 0.1 gives 25.3, which
	/// rounds to 25. An empty list gives 0.
	/// </summary>
	private int calculateTradeValue(EntityAmounts amounts, float commission)
	{
		int value = 0;
		int itemCount = amounts.getEntryCount();
		for(int i = 0; i < itemCount; ++i)
		{
			EntityAmount entityAmount = amounts.getEntry(i);
			value += this.getTradeValue(entityAmount.getEntityType()) * entityAmount.getAmount();
		}
		return Mathf.RoundToInt(value * (1 + commission));
	}

	private int getTradeValue(EntityType entityType)
	{
		ResourceType resourceType = entityType as ResourceType;
		// A resource outside its valid trade era is worth 1 per unit; every other entity type uses
		// its own trade value.
		if(resourceType != null && !resourceType.isValidTradeEra(TransientSingleton<KnowledgeManager>.CurrentInstance.getEra()))
		{
			return 1;
		}
		else
		{
			return entityType.getTradeValue();
		}
	}
}
}
