/*
 * Draws full-screen pictures with Unity's immediate-mode GUI: a black fade, a centered logo, and
 * the loading screen. The loading screen has top and bottom overlays, a progress bar or blinking
 * prompt, and a hint line. The draw methods save GUI.color first and restore it at the end. update
 * advances the blink phase that renderLoading reads, and renderLoading builds its styles on first
 * call from GUI.skin, which Unity only allows during OnGUI.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public class ScreenRenderer
  {
    private GUIStyle mLoadingStyle;
    private GUIStyle mLoadedStyle;
    private GUIStyle mHintStyle;

    /// <summary>
    /// Blink phase, kept in [0, 1) by update.
    /// </summary>
    private float mBlink;

    private const float LoadingImageHeight = 145f;
    private const float BarPositionY = 898f;

    public void renderFade(float alpha)
    {
      Color oldColor = GUI.color;
      GUI.color = new Color(0f, 0f, 0f, alpha);
      GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Constants.getBlackTexture());
      GUI.color = oldColor;
    }

    public void renderLoading(Texture2D loadingScreen, bool loaded, float progress, string loadingHint)
    {
      createStyles();
      Color oldColor = GUI.color;

      GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), loadingScreen);

      Texture2D overlayTopTexture = GlobalResources.getImage(GlobalImage.LoadingScreenOverlayTop);
      GUI.DrawTexture(new Rect(0f, 0f, Screen.width,
                               GuiConstants.getAdjustedSize(overlayTopTexture.height)), overlayTopTexture);

      Texture2D overlayBottomTexture = GlobalResources.getImage(GlobalImage.LoadingScreenOverlayBottom);
      float overlayBottomHeight = GuiConstants.getAdjustedSize(overlayBottomTexture.height);
      GUI.DrawTexture(new Rect(0f, Screen.height - overlayBottomHeight, Screen.width, overlayBottomHeight),
                      overlayBottomTexture);

      Texture2D barBackgroundTexture = GlobalResources.getImage(GlobalImage.LoadingBarBackground);
      Vector2 barSize = GuiConstants.getAdjustedSize(barBackgroundTexture.width, barBackgroundTexture.height);
      Vector2 barPosition = new Vector2((Screen.width - barSize.x) * 0.5f, GuiConstants.getAdjustedSize(BarPositionY));
      Rect barFullRect = new Rect(barPosition, barSize);
      if (loaded)
      {
        // When loaded, the rect moves up one bar height and grows to three bar heights, spanning a
        // bar above and below the bar's own place, so the centered prompt has room.
        barFullRect.position = new Vector2(barFullRect.position.x, barFullRect.position.y - barFullRect.size.y);
        barFullRect.size = new Vector2(barFullRect.size.x, barFullRect.size.y * 3f);
        GUIStyle labelStyle = mLoadedStyle;
        string text = StringList.get("press_any_key");
        // Triangle wave: alpha is 1 at phase 0, 0 at phase 0.5, then rises back toward 1; at
        // update's rate that is one cycle per 2 units of timeStep.
        GUI.color = new Color(1f, 1f, 1f, Mathf.Abs(mBlink - 0.5f) * 2f);
        GUI.Label(barFullRect, text, labelStyle);
      }
      else
      {
        GUI.DrawTexture(barFullRect, barBackgroundTexture);
        Texture2D barTexture = GlobalResources.getImage(GlobalImage.LoadingBar);
        // Insets the fill by a rounded 6 reference pixels per side, then scales its width by
        // progress; e.g. a 400-wide inner bar at 0.25 draws 100 wide.
        float space = Mathf.Round(GuiConstants.getAdjustedSize(6f));
        barFullRect.position += new Vector2(space, space);
        barFullRect.size -= new Vector2(space, space) * 2f;
        barFullRect.size = new Vector2((float)barFullRect.size.x * (float)progress, barFullRect.size.y);
        GUI.DrawTexture(barFullRect, barTexture);
      }

      GUI.color = Constants.ColorWhite;
      // Width is 90% of the screen height, not width, centered horizontally, with its top at 82.5%
      // of the height.
      float labelWidth = Screen.height * 0.9f;
      float labelHeight = Screen.height * 0.2f;
      Rect labelRect = new Rect((Screen.width - labelWidth) * 0.5f,
                                Screen.height * 0.825f,
                                labelWidth,
                                labelHeight);
      GUI.Label(labelRect, loadingHint, mHintStyle);
      GUI.color = oldColor;
    }

    public void renderLogo(Texture2D texture, float alpha)
    {
      Color oldColor = GUI.color;
      GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Constants.getBlackTexture());
      GUI.color = new Color(1f, 1f, 1f, alpha);

      // Scales as if authored for a 1080-high screen, keeping aspect; e.g. an 800x540 texture on a
      // 720-high screen draws 533.3x360, centered.
      float height = ((float)texture.height * Screen.height) / 1080f;
      float width = (height * (float)texture.width) / (float)texture.height;
      float x = (Screen.width - width) * 0.5f;
      float y = (Screen.height - height) * 0.5f;

      GUI.DrawTexture(new Rect(x, y, width, height), texture);
      GUI.color = oldColor;
    }

    public void update(float timeStep)
    {
      // Adds half of timeStep and keeps the fraction, so the phase wraps to [0, 1) even after a
      // step longer than a cycle.
      mBlink += timeStep * 0.5f;
      mBlink -= Mathf.Floor(mBlink);
    }

    private void createStyles()
    {
      // All three styles are built together, so a null mLoadingStyle means none exist yet.
      if (mLoadingStyle == null)
      {
        mLoadingStyle = new GUIStyle(GUI.skin.GetStyle("label"));
        mLoadingStyle.alignment = TextAnchor.MiddleLeft;
        FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Title);
        fontDefinition.applyToStyle(mLoadingStyle);
        mLoadingStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Large);
        mLoadingStyle.normal.textColor = GuiSettings.Instance.ButtonTextColor;

        mLoadedStyle = new GUIStyle(GUI.skin.GetStyle("label"));
        FontDefinition fontDefinition2 = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Title);
        fontDefinition2.applyToStyle(mLoadedStyle);
        mLoadedStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Large);
        mLoadedStyle.normal.textColor = GuiSettings.Instance.ButtonTextColor;
        mLoadedStyle.clipping = TextClipping.Overflow;
        mLoadedStyle.alignment = TextAnchor.MiddleCenter;

        mHintStyle = new GUIStyle(GUI.skin.GetStyle("label"));
        mHintStyle.alignment = TextAnchor.MiddleCenter;
        mHintStyle.normal.textColor = GuiSettings.Instance.TextColor;
        FontDefinition fontDefinition3 = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Italic);
        fontDefinition3.applyToStyle(mHintStyle);
        mHintStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Medium);
      }
    }
  }
}
