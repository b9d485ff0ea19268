using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Base class for all the game dialogs.
  /// </summary>
  public abstract class GuiGameDialog
  {
    /// <summary>
    /// Null once closed; isVisible and close both rely on this.
    /// </summary>
    protected GuiPanel mPanel;

    protected GuiGameDialog()
    {
    }

    virtual public void close()
    {
      // Guarded so that calling close twice removes the panel only once.
      if( mPanel != null )
      {
        Singleton<GuiManager>.Instance.removePanel(mPanel);
        mPanel = null;
      }
    }

    public bool isVisible()
    {
      return (mPanel != null);
    }
  }
}
