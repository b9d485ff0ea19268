/*
 * Builds the defense info panel as a two-column grid: an alert-level title and a gates title on
 * top, then a row of alert toggle buttons under the first and open/close gate buttons under the
 * second. The alert buttons are kept in mAlertButtons so onAlert can press exactly one of them and
 * pass the chosen level to the settlement manager. The gate buttons call setGatesOpen directly.
 * createLayout must run before populateLayout, since populateLayout clears the layout that
 * createLayout makes.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
    public class GuiDefensePanel : GuiInfoPanel {
        private GuiGridLayout mMainLayout;
        /// <summary>
        /// Indexed by the AlertLevel integer value, with one slot per level button; the slots are
        /// refilled each time populateLayout runs.
        /// </summary>
        private GuiButtonToggle[] mAlertButtons = new GuiButtonToggle[2];


        public GuiDefensePanel() { }

        protected override GuiLayout createLayout() {
            mMainLayout = new GuiGridLayout(2, GuiFlags.None);
            mMainLayout.setOuterMargin(0.0f);
            populateLayout();

            return mMainLayout;
        }

        public void populateLayout() {
            // Clearing first lets the panel be rebuilt without duplicate rows. The four adds at
            // the end fill the two columns row by row, titles first.
            mMainLayout.clear();
            mMainLayout.setInnerMargin(0.0f);

            GuiGridLayout alertLayout = new GuiGridLayout(-1, GuiFlags.None);
            alertLayout.add(createAlertButton(AlertLevel.NoAlert, Icon.AlertLevelNoAlert));
            alertLayout.add(createAlertButton(AlertLevel.Alert, Icon.AlertLevelAlert));
            alertLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

            GuiGridLayout gateLayout = new GuiGridLayout(-1, GuiFlags.None);
            gateLayout.add(createGateButton(GlobalResources.getIcon(Icon.OpenGates), StringList.get("tooltip_open_all_gates"), openGates));
            gateLayout.add(createGateButton(GlobalResources.getIcon(Icon.CloseGates), StringList.get("tooltip_close_all_gates"), closeGates));
            gateLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

            mMainLayout.add(createTitleLabel(StringList.get("defense_alert_level")));
            mMainLayout.add(createTitleLabel(StringList.get("defense_gates")));
            mMainLayout.add(alertLayout);
            mMainLayout.add(gateLayout);
        }

        private GuiElement createGateButton(Texture2D icon, string text, VoidCallback callback) {
            return new GuiModifier(new GuiButton(icon, text, GuiElementSize.Medium, callback), GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        private GuiLabel createTitleLabel(string str) {
            GuiLabel label = new GuiLabel(str, GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
            label.setTextColor(GuiSettings.Instance.TextColor);

            return label;
        }

        private GuiElement createAlertButton(AlertLevel alertLevel, Icon icon) {
            GuiButtonToggle button = new GuiButtonToggle(GlobalResources.getIcon(icon), StringList.get("tooltip_" + Util.camelCaseToLowerCase(alertLevel.ToString())), GuiElementSize.Medium, onAlert, alertLevel);
            // Storing the button under its level's integer value means that value must be 0 or 1
            // to fit this two-slot array.
            mAlertButtons[(int)alertLevel] = button;

            button.setToggleCallback(onToggle, alertLevel);

            // Only the button matching the settlement's current alert level starts pressed.
            if (SettlementManager.CurrentInstance.getAlertLevel() == alertLevel) {
                button.setValue(true);
            }

            return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
        }

        /// <summary>
        /// Works like a radio group: every button is released, then the one for the chosen level is
        /// pressed. Pressing an already active button therefore leaves it active.
        /// </summary>
        private void onAlert(object parameter) {
            for (int i = 0; i < mAlertButtons.Length; i++) {
                mAlertButtons[i].setValue(false);
            }

            mAlertButtons[(int)parameter].setValue(true);
            SettlementManager.CurrentInstance.setAlertLevel((AlertLevel)parameter);
        }

        /// <summary>
        /// The active flag is ignored, so toggling a button off still selects its level through
        /// onAlert.
        /// </summary>
        private void onToggle(object tag, bool active) {
            onAlert(tag);
        }

        private void openGates() {
            SettlementManager.CurrentInstance.setGatesOpen(true);
        }

        private void closeGates() {
            SettlementManager.CurrentInstance.setGatesOpen(false);
        }

        public override string getTitle() {
            return StringList.get("panel_defense");
        }

        public override Texture2D getIcon() {
            return GlobalResources.getIcon(Icon.Defense);
        }

        public override GameAction getGameAction() {
            return GameAction.OpenPanelDefense;
        }
    }
}
