/*
 * Normal game mode settings: several saves, pausing allowed, tech confirmation texts shown, raider
 * factor of 1.0, no era-independent attackers and no defending of animals in the same herd.
 */
namespace DawnOfMan
{
  /// <summary>
  /// Represents the Normal game mode.
  /// </summary>
  public class GameModeNormal : GameMode
  {
    public GameModeNormal() : base()
    {
    }

    public override bool isSingleSave()
    {
      return false;
    }
    public override bool isPauseAllowed()
    {
      return true;
    }
    public override SaveType getSaveType()
    {
      return SaveType.Save;
    }
    public override bool hasEraIndependentAttackers()
    {
      return false;
    }
    public override bool hasTechConfirmTexts()
    {
      return true;
    }
    public override float getRaiderFactor()
    {
      return 1.0f;
    }
    public override bool shouldDefendAnimalsInSameHerd()
    {
      return false;
    }
  }
}
