/*
 * Shows the end-of-level results window: statistics, a row of stars, and Retry and Continue
 * buttons. The constructor builds every Neoforce control once, parents them to one window and
 * hides it. Each Enter reapplies skins, fills labels and stars from
 * GameConfig.CurrentConfig.CurrentLevel, and shows the window. The buttons and the Enter key only
 * store a VictoryMenuState and hide the controls. GetTransition then turns that state's name into
 * a key for GameStateService.Screens, so the enum names must match the registered screen names.
 */
using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Input;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using EngineCore.Common.Localization;

namespace MonsterShooter.Screens
{
  /// <summary>
  /// Plain value pair of a display color and a line of text.
  /// </summary>
  public struct ConsoleItem
  {
    public Color Color;
    public string Text;
  }

  class VictoryScreen : GameScreen
  {
    /// <summary>
    /// None means no choice yet; every other member's name is used directly as a screen key in
    /// GetTransition.
    /// </summary>
    private enum VictoryMenuState
    {
      None,
      ChooseUnits,
      GamePlay,
      Map
    }
    #region TransitionVariables
    /// <summary>
    /// Set by the button handlers and read by GetTransition; Enter puts it back to None so a choice
    /// from an earlier visit cannot trigger a transition again.
    /// </summary>
    private VictoryMenuState state = VictoryMenuState.None;
    #endregion

    #region UIVariables

    private Manager m_manager;
    private Window window;

    private SoundButton continueButton;
    private SoundButton retryButton;
    private Label unitsBuiltLabel;
    private Label unitsLostLabel;
    private Label aliensKilledLabel;
    private Label levelTimeLabel;
    private Label levelGoldLabel;
    private Label sumLabel;
    private Label unitsBuiltLabelValue;
    private Label unitsLostLabelValue;
    private Label aliensKilledLabelValue;
    private Label levelTimeLabelValue;
    private Label levelGoldLabelValue;
    private Label sumLabelValue;
    private ImageBox starsBackgroundImage;
    /// <summary>
    /// StarsCount is static, so it already holds 5 when this instance field initializer sizes the
    /// array.
    /// </summary>
    private ImageBox[] stars = new ImageBox[StarsCount];
    #endregion

    #region StyleVariables
    /// <summary>
    /// Read only in RefreshLabels during Enter, so it must be set before the screen is entered;
    /// when false the summary value shows "N/A" instead of the level's StarsBonus.
    /// </summary>
    public bool NewStars { get; set; }

    /// <summary>
    /// Pixel layout constants. The "Right" and "Bottom" values are distances from the window's
    /// client edges, not coordinates.
    /// </summary>
    private int victoryWindowWidth = 600;
    private int victoryWindowHeight = 400;
    private int buttonsWidth = 150;
    private int buttonsHeight = 30;
    private int buttonsLeft = 30;
    private int buttonsRight = 60;
    private int buttonsBottom = 30;
    private int labelsTop = 30;
    private int labelsSpacing = 25;
    private int labelsLeft = 59;
    private int valueLabelsRight = 101;
    private int labelsWidth = 300;
    private int valueLabelsWidth = 300;
    private int labelsHeight = 30;
    private int valueLabelsHeight = 30;
    private int starsTop = 167;
    private int starsLeft = 88;
    private int starsSpacing = 35;
    private int starsWidth = 45;
    private int starsHeight = 45;
    /// <summary>
    /// Sizes the stars array and drives the loops in CreateStars and RefreshStars, which index
    /// every slot it covers.
    /// </summary>
    private static int StarsCount = 5;
    #endregion

    /// <summary>
    /// Builds the whole control tree once. Skins are not applied here; RefreshAllControlsSkins runs
    /// each time the screen is shown.
    /// </summary>
    public VictoryScreen(MonsterShooterGame game, ResourceManager resourceManager)
      : base(game, "Victory")
    {
      m_manager = game.Manager;

      window = new Window(m_manager);
      window.Init();
      window.Text = LocalizationManager.CurrentLocalization.GetStringById("VictoryWindowTitle");
      window.Width = victoryWindowWidth;
      window.Height = victoryWindowHeight;

      // Centering uses the width and height set just above, so those must be assigned first.
      window.Center();
      window.Visible = true;

      window.Movable = false;
      window.Resizable = false;
      window.StayOnTop = true;

      window.CloseButtonVisible = false;
      window.IconVisible = false;
      // Only the window is registered with the manager; every other control joins the tree by
      // setting Parent to the window.
      m_manager.Add(window);

      starsBackgroundImage = new ImageBox(m_manager);
      starsBackgroundImage.Init();
      starsBackgroundImage.Parent = window;
      starsBackgroundImage.SizeMode = SizeMode.Stretched;
      starsBackgroundImage.Image = GameConfig.CurrentConfig.GUIPrefabs.BackgroundVictory;
      // The strip starts 10 pixels left of the captions and ends 10 pixels past the value column,
      // hence the +20. With labelsLeft 59 and valueLabelsRight 101 the width is ClientWidth - 140.
      // Top 165 and height 50 frame the 45-pixel stars placed at 167.
      starsBackgroundImage.Left = labelsLeft - 10;
      starsBackgroundImage.Width = window.ClientWidth - valueLabelsRight - labelsLeft + 20;
      starsBackgroundImage.Top = 165;
      starsBackgroundImage.Height = 50;


      // These run after the window is sized because value-label positions are computed from
      // window.ClientWidth.
      CreateLabels();
      CreateValueLabels();
      CreateStars();

      retryButton = new SoundButton(m_manager, resourceManager);
      retryButton.Init();
      retryButton.Parent = window;
      retryButton.Width = buttonsWidth;
      retryButton.Height = buttonsHeight;
      retryButton.Text = LocalizationManager.CurrentLocalization.GetStringById("RetryButtonText");
      // Bottom-anchored: ClientHeight - 30 - 30 puts the button's lower edge 30 pixels above the
      // client bottom.
      retryButton.Top = retryButton.Parent.ClientHeight - buttonsHeight - buttonsBottom;
      retryButton.Left = buttonsLeft;
      retryButton.Click += retryButtonClick;

      continueButton = new SoundButton(m_manager, resourceManager);
      continueButton.Init();
      continueButton.Parent = window;
      continueButton.Width = buttonsWidth;
      continueButton.Height = buttonsHeight;
      continueButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ContinueButtonText");
      continueButton.Top = continueButton.Parent.ClientHeight - buttonsHeight - buttonsBottom;
      // Right-anchored: ClientWidth - 60 - 150 leaves 60 pixels between the button and the right
      // client edge.
      continueButton.Left = continueButton.Parent.ClientWidth - buttonsRight - buttonsWidth;
      continueButton.Click += continueButtonClick;

      // The window stays hidden until Enter calls ShowAllControls.
      HideAllControls();
    }

    #region UIManagment

    /// <summary>
    /// Places the star boxes left to right with a step of starsWidth + starsSpacing = 80, giving
    /// lefts 88, 168, 248, 328 and 408. All start gold; RefreshStars picks the real images.
    /// </summary>
    private void CreateStars()
    {
      Texture2D goldStar = GameConfig.CurrentConfig.GUIPrefabs.GoldStar;

      // Running x position advanced after each box.
      int left = starsLeft;
      for (int i = 0; i < StarsCount; i++)
      {
        stars[i] = new ImageBox(m_manager);
        stars[i].Init();
        stars[i].Parent = window;
        stars[i].Image = goldStar;
        stars[i].Width = starsWidth;
        stars[i].Height = starsHeight;
        stars[i].Top = starsTop;
        stars[i].Left = left;
        stars[i].SizeMode = SizeMode.Stretched;
        stars[i].Passive = true;
        left += starsWidth + starsSpacing;
      }
    }

    /// <summary>
    /// Stacks five caption labels at labelsTop + n * 25, i.e. tops 30, 55, 80, 105 and 130, all at
    /// the same left. The summary caption sits apart below the star strip.
    /// </summary>
    private void CreateLabels()
    {
      unitsBuiltLabel = new Label(m_manager);
      unitsBuiltLabel.Init();
      unitsBuiltLabel.Parent = window;
      unitsBuiltLabel.Name = "UnitsBuilded";
      unitsBuiltLabel.Passive = true;
      unitsBuiltLabel.Left = labelsLeft; 
      unitsBuiltLabel.Top = labelsTop;
      unitsBuiltLabel.Width = labelsWidth;
      unitsBuiltLabel.Height = labelsHeight;
      unitsBuiltLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("UnitsBuiltLabel");

      unitsLostLabel = new Label(m_manager);
      unitsLostLabel.Init();
      unitsLostLabel.Parent = window;
      unitsLostLabel.Name = "UnitsKilled";
      unitsLostLabel.Passive = true;
      unitsLostLabel.Left = labelsLeft;
      unitsLostLabel.Top = labelsTop + labelsSpacing;
      unitsLostLabel.Width = labelsWidth;
      unitsLostLabel.Height = labelsHeight;
      unitsLostLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("UnitsLostLabel");

      aliensKilledLabel = new Label(m_manager);
      aliensKilledLabel.Init();
      aliensKilledLabel.Parent = window;
      aliensKilledLabel.Name = "AliensKilled";
      aliensKilledLabel.Passive = true;
      aliensKilledLabel.Left = labelsLeft ; 
      aliensKilledLabel.Top = labelsTop + labelsSpacing * 2;
      aliensKilledLabel.Width = labelsWidth;
      aliensKilledLabel.Height = labelsHeight;
      aliensKilledLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("AliensKilledLabel");

      levelTimeLabel = new Label(m_manager);
      levelTimeLabel.Init();
      levelTimeLabel.Parent = window;
      levelTimeLabel.Name = "TimeBonus";
      levelTimeLabel.Passive = true;
      levelTimeLabel.Left = labelsLeft;
      levelTimeLabel.Top = labelsTop + labelsSpacing * 3;
      levelTimeLabel.Width = labelsWidth;
      levelTimeLabel.Height = labelsHeight;
      levelTimeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("LevelTimeLabel");

      levelGoldLabel = new Label(m_manager);
      levelGoldLabel.Init();
      levelGoldLabel.Parent = window;
      levelGoldLabel.Name = "GoldBonus";
      levelGoldLabel.Passive = true;
      levelGoldLabel.Left = labelsLeft;
      levelGoldLabel.Top = labelsTop + labelsSpacing * 4;
      levelGoldLabel.Width = labelsWidth;
      levelGoldLabel.Height = labelsHeight;
      levelGoldLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("LevelGoldLabel");

      sumLabel = new Label(m_manager);
      sumLabel.Init();
      sumLabel.Parent = window;
      sumLabel.Name = "SumBonus";
      sumLabel.Passive = true;
      // The summary caption is moved 15 pixels left and made 50 wider and 10 taller than the other
      // captions, at a fixed top of 240.
      sumLabel.Left = labelsLeft - 15;
      sumLabel.Top = 240;
      sumLabel.Width = labelsWidth + 50;
      sumLabel.Height = labelsHeight + 10;
      sumLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("SumBonusLabel");
    }

    /// <summary>
    /// Builds the right-aligned value column. Each left is ClientWidth - valueLabelsRight - width,
    /// so the right edge stays 101 pixels from the client edge whatever the window width. Width and
    /// height are set before Left because Left reads Width.
    /// </summary>
    private void CreateValueLabels()
    {
      unitsBuiltLabelValue = new Label(m_manager);
      unitsBuiltLabelValue.Init();
      unitsBuiltLabelValue.Parent = window;
      unitsBuiltLabelValue.Name = "UnitsBuiltValue";
      unitsBuiltLabelValue.Passive = true;
      unitsBuiltLabelValue.Width = valueLabelsWidth;
      unitsBuiltLabelValue.Height = valueLabelsHeight;
      unitsBuiltLabelValue.Left = unitsBuiltLabelValue.Parent.ClientWidth - valueLabelsRight - unitsBuiltLabelValue.Width;
      unitsBuiltLabelValue.Top = labelsTop;
      unitsBuiltLabelValue.Alignment = Alignment.MiddleRight;

      unitsLostLabelValue = new Label(m_manager);
      unitsLostLabelValue.Init();
      unitsLostLabelValue.Parent = window;
      unitsLostLabelValue.Name = "UnitsLostValue";
      unitsLostLabelValue.Passive = true;
      unitsLostLabelValue.Width = valueLabelsWidth;
      unitsLostLabelValue.Height = valueLabelsHeight;
      unitsLostLabelValue.Left = unitsBuiltLabelValue.Parent.ClientWidth - valueLabelsRight - unitsBuiltLabelValue.Width;
      unitsLostLabelValue.Top = labelsTop + labelsSpacing;
      unitsLostLabelValue.Alignment = Alignment.MiddleRight;

      aliensKilledLabelValue = new Label(m_manager);
      aliensKilledLabelValue.Init();
      aliensKilledLabelValue.Parent = window;
      aliensKilledLabelValue.Name = "AliensKilledValue";
      aliensKilledLabelValue.Passive = true;
      aliensKilledLabelValue.Width = valueLabelsWidth;
      aliensKilledLabelValue.Height = valueLabelsHeight;
      aliensKilledLabelValue.Left = aliensKilledLabelValue.Parent.ClientWidth - valueLabelsRight - aliensKilledLabelValue.Width;
      aliensKilledLabelValue.Top = labelsTop + labelsSpacing * 2;
      aliensKilledLabelValue.Alignment = Alignment.MiddleRight;

      levelTimeLabelValue = new Label(m_manager);
      levelTimeLabelValue.Init();
      levelTimeLabelValue.Parent = window;
      levelTimeLabelValue.Name = "TimeBonusValue";
      levelTimeLabelValue.Passive = true;
      levelTimeLabelValue.Width = valueLabelsWidth;
      levelTimeLabelValue.Height = valueLabelsHeight;
      levelTimeLabelValue.Left = levelTimeLabelValue.Parent.ClientWidth - valueLabelsRight - levelTimeLabelValue.Width;
      levelTimeLabelValue.Top = labelsTop + labelsSpacing * 3;
      levelTimeLabelValue.Alignment = Alignment.MiddleRight;

      levelGoldLabelValue = new Label(m_manager);
      levelGoldLabelValue.Init();
      levelGoldLabelValue.Parent = window;
      levelGoldLabelValue.Name = "GoldBonusValue";
      levelGoldLabelValue.Passive = true;
      levelGoldLabelValue.Width = valueLabelsWidth;
      levelGoldLabelValue.Height = valueLabelsHeight;
      levelGoldLabelValue.Left = levelGoldLabelValue.Parent.ClientWidth - valueLabelsRight - levelGoldLabelValue.Width;
      levelGoldLabelValue.Top = labelsTop + labelsSpacing * 4;
      levelGoldLabelValue.Alignment = Alignment.MiddleRight;

      sumLabelValue = new Label(m_manager);
      sumLabelValue.Init();
      sumLabelValue.Parent = window;
      sumLabelValue.Name = "SumBonusValue";
      sumLabelValue.Passive = true;
      // The summary value is 60 wider. The +15 on Left shifts its right edge 15 pixels further
      // right than the other values, mirroring the summary caption's shift to the left.
      sumLabelValue.Width = valueLabelsWidth + 60;
      sumLabelValue.Height = valueLabelsHeight + 10;
      sumLabelValue.Left = sumLabelValue.Parent.ClientWidth - valueLabelsRight - sumLabelValue.Width + 15;
      sumLabelValue.Top = 240;
      sumLabelValue.Alignment = Alignment.MiddleRight;
    }

    /// <summary>
    /// Looks up skin entries by key in the manager's current skin and applies them. Captions and
    /// values share "Custom.Label.Victory"; only the summary pair uses "Custom.Label.Summary".
    /// </summary>
    void RefreshAllControlsSkins()
    {
      Helper.SetSkin(window, m_manager.Skin.Controls["Custom.Window"]);


      Helper.SetSkin(continueButton, m_manager.Skin.Controls["Custom.Button.Orange"]);
      Helper.SetSkin(retryButton, m_manager.Skin.Controls["Custom.Button.Green"]);

      Helper.SetSkin(unitsBuiltLabel, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(unitsLostLabel, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(aliensKilledLabel, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(levelTimeLabel, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(levelGoldLabel, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(sumLabel, m_manager.Skin.Controls["Custom.Label.Summary"]);

      Helper.SetSkin(unitsBuiltLabelValue, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(unitsLostLabelValue, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(aliensKilledLabelValue, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(levelTimeLabelValue, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(levelGoldLabelValue, m_manager.Skin.Controls["Custom.Label.Victory"]);
      Helper.SetSkin(sumLabelValue, m_manager.Skin.Controls["Custom.Label.Summary"]);
    }
    /// <summary>
    /// Colors the first GoldStars boxes gold and the rest empty. With GoldStars 3, indexes 0 to 2
    /// are gold and 3 and 4 are empty; 0 or less gives all empty, and 5 or more gives all gold.
    /// </summary>
    void RefreshStars()
    {
      var config = GameConfig.CurrentConfig;
      Texture2D goldStar = config.GUIPrefabs.GoldStar;
      Texture2D emptyStar = config.GUIPrefabs.EmptyStar;
      int currentStars = config.CurrentLevel.GoldStars;
      for (int i = 0; i < StarsCount; i++)
      {
        stars[i].Image = i < currentStars ? goldStar : emptyStar;
      }
    }
    /// <summary>
    /// Fills the value labels from the current GameLevel each time the screen is shown, so they
    /// reflect the level just finished.
    /// </summary>
    void RefreshLabels()
    {
      GameLevel level = GameConfig.CurrentConfig.CurrentLevel;
      unitsBuiltLabelValue.Text = level.UnitsBuilt.ToString();
      unitsLostLabelValue.Text = level.UnitsLost.ToString();
      aliensKilledLabelValue.Text = level.AliensKilled.ToString();
      int goldBonus = level.MaxGoldBonus;
      bool playOnce = level.LevelDescription.PlayOnce;
      var difficulty = GameConfig.CurrentConfig.CurrentDifficultyLevel;
      // With no difficulty level the factor is 1, which leaves the bonus unchanged apart from the
      // int cast.
      float moneyPercent = difficulty != null ? difficulty.MoneyPercent : 1f;
      // Play-once levels show the full MaxGoldBonus. Other levels scale it by the difficulty's
      // MoneyPercent (not at all without a difficulty level, as GameLevel pays it) and truncate,
      // so 333 * 0.5 shows as 166.
      goldBonus = playOnce ? goldBonus : (int)(goldBonus * moneyPercent);
      levelGoldLabelValue.Text = goldBonus.ToString();
      // The text comes out as m:ss. For example, 125.7 is cast to 125 first, giving 2 and 5, which
      // shows as "2:05".
      int minutes = (int)level.CurrentLevelTime / 60;
      int seconds = (int)level.CurrentLevelTime % 60;
      string timeText = seconds.ToString();
      // Pads seconds to two digits so 5 seconds shows as "05".
      if (seconds < 10)
      {
        timeText = "0" + timeText;
      }
      timeText = minutes.ToString() + ":" + timeText;
      levelTimeLabelValue.Text = timeText;
      // Shows the level's StarsBonus only when NewStars was set before entering.
      sumLabelValue.Text = NewStars ? GameConfig.CurrentConfig.CurrentLevel.StarsBonus.ToString() : "N/A";
    }
   
    /// <summary>
    /// Shows the window and focuses it, then refreshes skins, labels and stars so they reflect the
    /// current level each time the screen appears.
    /// </summary>
    private void ShowAllControls()
    {
      window.Visible = true;
      window.Focused = true;
      Visible = true;
      RefreshAllControlsSkins();
      RefreshLabels();
      RefreshStars();
    }
    /// <summary>
    /// Hides both the window and the screen itself; used once at construction and again after every
    /// button choice.
    /// </summary>
    private void HideAllControls()
    {
      window.Visible = false;
      Visible = false;
    }
    #endregion

    #region UIEvents


    /// <summary>
    /// Advances CurrentLevelIndex before SaveProfile, so the saved profile already points at the
    /// next level. It then hides and resets the gameplay screen and queues the Map transition. The
    /// Enter key also calls this with null arguments, which the body never reads.
    /// </summary>
    private void continueButtonClick(object sender, EventArgs e)
    {
      GameConfig.CurrentConfig.CurrentLevelIndex += 1;
      GameConfig.CurrentConfig.SaveProfile();
      GameStateService.Screens["GamePlay"].Visible = false;
      (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
      state = VictoryMenuState.Map;
      HideAllControls();
    }

    /// <summary>
    /// Special case for the first level played exactly once: the gameplay screen is reset,
    /// PlayCount goes back to 0 and the next screen is GamePlay. Every other case queues
    /// ChooseUnits without resetting gameplay here.
    /// </summary>
    private void retryButtonClick(object sender, EventArgs e)
    {
      var config = GameConfig.CurrentConfig;
      if (config.CurrentLevelIndex == 0 &&
        config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount == 1)
      {
        Visible = false;
        state = VictoryMenuState.GamePlay;
        (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
        config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount = 0;
      }
      else
      {
        state = VictoryMenuState.ChooseUnits;
      }

      HideAllControls();
    }
    #endregion

    #region Override
    /// <summary>
    /// The state is cleared before the controls are shown, so a leftover choice cannot end the
    /// screen on its first GetTransition.
    /// </summary>
    public override void Enter(GameTime gameTime, ref  GameScreen previousScreen)
    {
      state = VictoryMenuState.None;
      ShowAllControls();
      base.Enter(gameTime, ref previousScreen);
    }
    /// <summary>
    /// Polled for a transition. Pressing Enter acts like Continue, but only while this is the
    /// current screen. Because the state is read right after, the Map transition is chosen in the
    /// same call. newScreen is only assigned once a button or key has set a state, and the method
    /// returns true in every case.
    /// </summary>
    public override bool GetTransition(GameTime gameTime, ref  GameScreen newScreen)
    {
      if (InputService.IsKeyPressed(Keys.Enter) && GameStateService.CurrentScreen == this)
      {
        continueButtonClick(null, null);
      }
      if (state != VictoryMenuState.None)
      {
        // For example, VictoryMenuState.ChooseUnits becomes the key "ChooseUnits".
        newScreen = GameStateService.Screens[state.ToString()];
      }

      return true;
    }
    #endregion
  }
}
