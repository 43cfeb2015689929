#region Using Directives

//System namespaces

using System.Xml.Serialization;

//XNA framework

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

//Internal engine's namespaces
using EngineCore.Common.Resources;
using EngineCore.Common.Localization;
using EngineCore.Common;

#endregion //Using Directives

namespace MonsterShooter.Gameplay.Common.GUI
  {
  /// <summary>
  /// Класс хранит настройки GUI
  /// </summary>
  public class GUIPrefabs
    {
    #region HUD

    /// <summary>
    /// Each XmlElement name matches its property name, so the XML file must use exactly these
    /// element names. XmlSerializer skips elements it does not recognise and leaves a property
    /// whose element is absent at null, so changing an attribute string empties the value instead
    /// of raising an error. This sound ID stays a plain string: Initialize does not resolve it, so
    /// the code that plays the sound does the lookup.
    /// </summary>
    [XmlElement("HoveredButtonSoundID")]
    public string HoveredButtonSoundID { get; set; }

    [XmlElement("ClickedButtonSoundID")]
    public string ClickedButtonSoundID { get; set; }

    [XmlElement("ClickedSlotSoundID")]
    public string ClickedSlotSoundID { get; set; }

    /// <summary>
    /// Like the sound IDs above, the music ID is held only as a string, and nothing in this class
    /// loads or checks it.
    /// </summary>
    [XmlElement("MainMenuMusicID")]
    public string MainMenuMusicID { get; set; }

    /// <summary>
    /// Initialize writes LifebarSettings.LifebarTexture through this reference, so the XML must
    /// contain a LifebarSettings element. If it is missing, the property stays null and Initialize
    /// throws a NullReferenceException at that step, after all the textures before it have already
    /// been loaded.
    /// </summary>
    [XmlElement("LifebarSettings")]
    public LifebarSettings LifebarSettings { get; set; }

    /// <summary>
    /// Initialize does not touch GameHUDSettings, GameToolbarSettings, MainMenuSettings or
    /// FontsSettings, so any resources inside those objects are not prepared by this class.
    /// </summary>
    [XmlElement("GameHUDSettings")]
    public GameHUDSettings GameHUDSettings { get; set; }


    [XmlElement("GameToolbarSettings")]
    public GameToolbarSettings GameToolbarSettings { get; set; }

    /// <summary>
    /// Initialize dereferences this object in its very first statement, so a missing
    /// GrenadeIconSettings element makes it throw before any texture in this class is loaded.
    /// </summary>
    [XmlElement("GrenadeIconSettings")]
    public GrenadeIconSettings GrenadeIconSettings { get; set; }

    [XmlElement("MainMenuSettings")]
    public MainMenuSettings MainMenuSettings { get; set; }

    /// <summary>
    /// GetDescriptionForCount reads CountDescriptions from this object on every call, so the
    /// element must be present in the XML before that method is used; a null here or in the list
    /// throws when the loop starts.
    /// </summary>
    [XmlElement("MissionScreenSettings")]
    public MissionScreenSettings MissionScreenSettings { get; set; }

    [XmlElement("FontsSettings")]
    public FontsSettings FontsSettings { get; set; }

    /// <summary>
    /// From here on most entries come in pairs: a serialized path string and an XmlIgnore Texture2D
    /// that Initialize fills by loading that path. The texture has a private setter, so only
    /// Initialize can assign it, and it reads null until Initialize has run.
    /// </summary>
    [XmlElement("ButtonBackTextureNormalPath")]
    public string ButtonBackTextureNormalPath { get; set; }

    /// <summary>
    /// Текстура кнопки в нормальном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D ButtonBackTextureNormal { get; private set; }

    [XmlElement("ButtonBackTextureLockedPath")]
    public string ButtonBackTextureLockedPath { get; set; }

    /// <summary>
    /// Текстура кнопки в заблокированном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D ButtonBackTextureLocked { get; private set; }

    /// <summary>
    /// The charge texture is loaded from its own path, separate from the normal, locked and
    /// unavailable states.
    /// </summary>
    [XmlElement("ButtonBackTextureChargePath")]
    public string ButtonBackTextureChargePath { get; set; }

    /// <summary>
    /// Текстура заряда кнопки
    /// </summary>
    [XmlIgnore]
    public Texture2D ButtonBackTextureCharge { get; private set; }

    [XmlElement("ButtonBackTextureUnavailablePath")]
    public string ButtonBackTextureUnavailablePath { get; set; }

    /// <summary>
    /// Текстура кнопки в недоступном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D ButtonBackTextureUnavailable { get; private set; }

    /// <summary>
    /// The pause, camera, green, blue, planet and settings buttons each have three textures, one
    /// for each state named in the suffix: Active, Hovered and Clicked. Initialize loads all three,
    /// so leaving one path out of the XML passes a null path to SafeLoadTexture for that state.
    /// </summary>
    [XmlElement("PauseButtonActivePath")]
    public string PauseButtonActivePath { get; set; }

    /// <summary>
    /// Текстура кнопки в нормальном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D PauseButtonActive { get; private set; }

    [XmlElement("PauseButtonHoveredPath")]
    public string PauseButtonHoveredPath { get; set; }

    /// <summary>
    /// Текстура кнопки в выдленном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D PauseButtonHovered { get; private set; }

    [XmlElement("PauseButtonClickedPath")]
    public string PauseButtonClickedPath { get; set; }

    /// <summary>
    /// Текстура кнопки в нажатом состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D PauseButtonClicked { get; private set; }

    [XmlElement("CameraButtonActivePath")]
    public string CameraButtonActivePath { get; set; }

    /// <summary>
    /// Текстура кнопки в нормальном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D CameraButtonActive { get; private set; }

    [XmlElement("CameraButtonHoveredPath")]
    public string CameraButtonHoveredPath { get; set; }

    /// <summary>
    /// Текстура кнопки в выдленном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D CameraButtonHovered { get; private set; }

    [XmlElement("CameraButtonClickedPath")]
    public string CameraButtonClickedPath { get; set; }

    /// <summary>
    /// Текстура кнопки в нажатом состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D CameraButtonClicked { get; private set; }

    //Зеленая кнопка
    [XmlElement("GreenButtonActivePath")]
    public string GreenButtonActivePath { get; set; }

    /// <summary>
    /// Текстура кнопки в нормальном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D GreenButtonActive { get; private set; }

    [XmlElement("GreenButtonHoveredPath")]
    public string GreenButtonHoveredPath { get; set; }

    /// <summary>
    /// Текстура кнопки в выдленном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D GreenButtonHovered { get; private set; }

    [XmlElement("GreenButtonClickedPath")]
    public string GreenButtonClickedPath { get; set; }

    /// <summary>
    /// Текстура кнопки в нажатом состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D GreenButtonClicked { get; private set; }

    //Синяя кнопка
    [XmlElement("BlueButtonActivePath")]
    public string BlueButtonActivePath { get; set; }

    /// <summary>
    /// Текстура кнопки в нормальном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D BlueButtonActive { get; private set; }

    [XmlElement("BlueButtonHoveredPath")]
    public string BlueButtonHoveredPath { get; set; }

    /// <summary>
    /// Текстура кнопки в выдленном состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D BlueButtonHovered { get; private set; }

    [XmlElement("BlueButtonClickedPath")]
    public string BlueButtonClickedPath { get; set; }

    /// <summary>
    /// Текстура кнопки в нажатом состоянии
    /// </summary>
    [XmlIgnore]
    public Texture2D BlueButtonClicked { get; private set; }

    /// <summary>
    /// The planet and settings arrow buttons have no doc comments, but they follow the same Active,
    /// Hovered and Clicked pattern as the pause and camera buttons above.
    /// </summary>
    [XmlElement("NextPlanetButtonActivePath")]
    public string NextPlanetButtonActivePath { get; set; }

    /// <summary>
    /// Like every private-set texture here, this one is assigned only by Initialize.
    /// </summary>
    [XmlIgnore]
    public Texture2D NextPlanetButtonActive { get; private set; }

    [XmlElement("NextPlanetButtonHoveredPath")]
    public string NextPlanetButtonHoveredPath { get; set; }

    [XmlIgnore]
    public Texture2D NextPlanetButtonHovered { get; private set; }

    [XmlElement("NextPlanetButtonClickedPath")]
    public string NextPlanetButtonClickedPath { get; set; }

    [XmlIgnore]
    public Texture2D NextPlanetButtonClicked { get; private set; }

    [XmlElement("PreviousPlanetButtonActivePath")]
    public string PreviousPlanetButtonActivePath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousPlanetButtonActive { get; private set; }

    [XmlElement("PreviousPlanetButtonHoveredPath")]
    public string PreviousPlanetButtonHoveredPath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousPlanetButtonHovered { get; private set; }

    [XmlElement("PreviousPlanetButtonClickedPath")]
    public string PreviousPlanetButtonClickedPath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousPlanetButtonClicked { get; private set; }


    /// <summary>
    /// The timer background follows the usual pair pattern: a serialized path and a texture that is
    /// loaded once.
    /// </summary>
    [XmlElement("TimerBackTexturePath")]
    public string TimerBackTexturePath { get; set; }

    [XmlIgnore]
    public Texture2D TimerBackTexture { get; private set; }

    /// <summary>
    /// The enemy and player health bars each have three textures: background, effects and charge.
    /// Initialize loads them in the order background, charge, effects, which differs from the
    /// declaration order here, but each result goes to its own property.
    /// </summary>
    [XmlElement("EnemyHealthBarBackgroundPath")]
    public string EnemyHealthBarBackgroundPath { get; set; }

    [XmlIgnore]
    public Texture2D EnemyHealthBarBackground { get; private set; }

    [XmlElement("EnemyHealthBarEffectsPath")]
    public string EnemyHealthBarEffectsPath { get; set; }

    [XmlIgnore]
    public Texture2D EnemyHealthBarEffects { get; private set; }

    [XmlElement("EnemyHealthBarChargePath")]
    public string EnemyHealthBarChargePath { get; set; }

    [XmlIgnore]
    public Texture2D EnemyHealthBarCharge { get; private set; }

    [XmlElement("PlayerHealthBarBackgroundPath")]
    public string PlayerHealthBarBackgroundPath { get; set; }

    [XmlIgnore]
    public Texture2D PlayerHealthBarBackground { get; private set; }

    [XmlElement("PlayerHealthBarEffectsPath")]
    public string PlayerHealthBarEffectsPath { get; set; }

    [XmlIgnore]
    public Texture2D PlayerHealthBarEffects { get; private set; }

    [XmlElement("PlayerHealthBarChargePath")]
    public string PlayerHealthBarChargePath { get; set; }

    [XmlIgnore]
    public Texture2D PlayerHealthBarCharge { get; private set; }

    /// <summary>
    /// The money and crystal icons are plain path and texture pairs, each loaded independently in
    /// Initialize.
    /// </summary>
    [XmlElement("MoneyIconPath")]
    public string MoneyIconPath { get; set; }

    [XmlIgnore]
    public Texture2D MoneyIcon { get; private set; }

    [XmlElement("CrystalIconPath")]
    public string CrystalIconPath { get; set; }

    [XmlIgnore]
    public Texture2D CrystalIcon { get; private set; }

    [XmlElement("NotAvaliableTexturePath")]
    public string NotAvaliableTexturePath { get; set; }

    [XmlIgnore]
    public Texture2D NotAvaliableTexture { get; private set; }

    [XmlElement("KilledMonstersIconPath")]
    public string KilledMonstersIconPath { get; set; }

    [XmlIgnore]
    public Texture2D KilledMonstersIcon { get; private set; }

    [XmlElement("AirstrikeTextureNormalPath")]
    public string AirstrikeTextureNormalPath { get; set; }

    [XmlIgnore]
    public Texture2D AirstrikeTextureNormal { get; private set; }

    [XmlElement("AirstrikeTextureHoveredPath")]
    public string AirstrikeTextureHoveredPath { get; set; }

    [XmlIgnore]
    public Texture2D AirstrikeTextureHovered { get; private set; }

    [XmlElement("AirstrikeTextureChargePath")]
    public string AirstrikeTextureChargePath { get; set; }

    [XmlIgnore]
    public Texture2D AirstrikeTextureCharge { get; private set; }

    [XmlElement("CrosshairTexturePath")]
    public string CrosshairTexturePath { get; set; }

    /// <summary>
    /// Unlike every other texture in this class, this one has a public setter, so code outside the
    /// class can replace the crosshair after Initialize. XmlIgnore is what keeps XmlSerializer from
    /// trying to map this writable Texture2D property.
    /// </summary>
    [XmlIgnore]
    public Texture2D CrosshairTexture { get; set; }

    #endregion

    #region Первое меню

    [XmlElement("NewTexturePath")]
    public string NewTexturePath { get; set; }    // здесь имя для первого меню "начать игру"

    /// <summary>
    /// NewTexture is loaded by Initialize together with the HUD textures, even though it sits in
    /// the first-menu region.
    /// </summary>
    [XmlIgnore]
    public Texture2D NewTexture { get; private set; }


    /// <summary>
    /// The gold and empty star textures are separate pairs; Initialize loads both one after the
    /// other.
    /// </summary>
    [XmlElement("GoldStarPath")]
    public string GoldStarPath { get; set; }

    [XmlIgnore]
    public Texture2D GoldStar { get; private set; }

    [XmlElement("EmptyStarPath")]
    public string EmptyStarPath { get; set; }

    [XmlIgnore]
    public Texture2D EmptyStar { get; private set; }

    [XmlElement("BackgroundVictoryPath")]
    public string BackgroundVictoryPath { get; set; }

    /// <summary>
    /// The victory background is loaded together with the star textures.
    /// </summary>
    [XmlIgnore]
    public Texture2D BackgroundVictory { get; private set; }


    /// <summary>
    /// This path and PlanetsMapPath have no Texture2D partner, and Initialize never reads them, so
    /// the code that reads each string is responsible for loading what it names.
    /// </summary>
    [XmlElement("MainMenuBackgroundMapPath")]
    public string MainMenuBackgroundMapPath { get; set; }

    [XmlElement("PlanetsMapPath")]
    public string PlanetsMapPath { get; set; }


    /// <summary>
    /// The company logo is loaded near the end of Initialize, after LifebarSettings, so a missing
    /// LifebarSettings element leaves it null.
    /// </summary>
    [XmlElement("CompanyLogoPath")]
    public string CompanyLogoPath { get; set; }

    [XmlIgnore]
    public Texture2D CompanyLogo { get; private set; }


    /// <summary>
    /// The selected profile and selected level backgrounds are independent pairs with no shared
    /// texture.
    /// </summary>
    [XmlElement("SelectedProfileBackgroundPath")]
    public string SelectedProfileBackgroundPath { get; set; }

    [XmlIgnore]
    public Texture2D SelectedProfileBackground { get; private set; }


    [XmlElement("SelectedLevelBackgroundPath")]
    public string SelectedLevelBackgroundPath { get; set; }

    [XmlIgnore]
    public Texture2D SelectedLevelBackground { get; private set; }


    [XmlElement("PassedLevelImagePath")]
    public string PassedLevelImagePath { get; set; }

    [XmlIgnore]
    public Texture2D PassedLevelImage { get; private set; }


    [XmlElement("PreviousSettingsButtonActivePath")]
    public string PreviousSettingsButtonActivePath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousSettingsButtonActive { get; private set; }

    [XmlElement("PreviousSettingsButtonHoveredPath")]
    public string PreviousSettingsButtonHoveredPath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousSettingsButtonHovered { get; private set; }

    [XmlElement("PreviousSettingsButtonClickedPath")]
    public string PreviousSettingsButtonClickedPath { get; set; }

    [XmlIgnore]
    public Texture2D PreviousSettingsButtonClicked { get; private set; }

    [XmlElement("NextSettingsButtonActivePath")]
    public string NextSettingsButtonActivePath { get; set; }

    [XmlIgnore]
    public Texture2D NextSettingsButtonActive { get; private set; }

    [XmlElement("NextSettingsButtonHoveredPath")]
    public string NextSettingsButtonHoveredPath { get; set; }

    [XmlIgnore]
    public Texture2D NextSettingsButtonHovered { get; private set; }

    [XmlElement("NextSettingsButtonClickedPath")]
    public string NextSettingsButtonClickedPath { get; set; }

    [XmlIgnore]
    public Texture2D NextSettingsButtonClicked { get; private set; }

    [XmlElement("CreditsImagePath")]
    public string CreditsImagePath { get; set; }

    [XmlIgnore]
    public Texture2D CreditsImage { get; private set; }


    [XmlElement("SplashImagePath")]
    public string SplashImagePath { get; set; }

    [XmlIgnore]
    public Texture2D SplashImage { get; private set; }


    /// <summary>
    /// The help images are three numbered pairs rather than a list. Adding a fourth means adding a
    /// path property, a texture property and a line in Initialize.
    /// </summary>
    [XmlElement("HelpImage1Path")]
    public string HelpImage1Path { get; set; }

    [XmlIgnore]
    public Texture2D HelpImage1 { get; private set; }

    [XmlElement("HelpImage2Path")]
    public string HelpImage2Path { get; set; }

    [XmlIgnore]
    public Texture2D HelpImage2 { get; private set; }

    [XmlElement("HelpImage3Path")]
    public string HelpImage3Path { get; set; }

    [XmlIgnore]
    public Texture2D HelpImage3 { get; private set; }

    /// <summary>
    /// The nag screens use the same numbered pattern as the help images, and Initialize loads them
    /// last of all.
    /// </summary>
    [XmlElement("NagScreen1Path")]
    public string NagScreen1Path { get; set; }

    [XmlIgnore]
    public Texture2D NagScreen1 { get; private set; }
    [XmlElement("NagScreen2Path")]
    public string NagScreen2Path { get; set; }

    [XmlIgnore]
    public Texture2D NagScreen2 { get; private set; }
    [XmlElement("NagScreen3Path")]
    public string NagScreen3Path { get; set; }

    [XmlIgnore]
    public Texture2D NagScreen3 { get; private set; }

    /// <summary>
    /// The gray overlay is a texture in its own right, separate from the help images it is named
    /// for; Initialize loads it right after HelpImage3.
    /// </summary>
    [XmlElement("OpaqueGrayForHelpImagePath")]
    public string OpaqueGrayForHelpImagePath { get; set; }

    [XmlIgnore]
    public Texture2D OpaqueGrayForHelpImage { get; private set; }


    /// <summary>
    /// The congratulation background is loaded after the gray overlay, just before GameLogo.
    /// </summary>
    [XmlElement("CongratulationBackgroundImagePath")]
    public string CongratulationBackgroundImagePath { get; set; }

    [XmlIgnore]
    public Texture2D CongratulationBackgroundImage { get; private set; }


    [XmlElement("GameLogoPath")]
    public string GameLogoPath { get; set; }

    [XmlIgnore]
    public Texture2D GameLogo { get; private set; }

    #endregion
    #region Второе меню

    /// <summary>
    /// TutorialArrow is the only texture in the second-menu region, and Initialize loads it just
    /// before the nag screens.
    /// </summary>
    [XmlElement("TutorialArrowPath")]
    public string TutorialArrowPath { get; set; }     //силка для второго меню "стрелка туториала"

    [XmlIgnore]
    public Texture2D TutorialArrow { get; private set; }

    #endregion



    /// <summary>
    /// Инициализация текстур
    /// </summary>
    public void Initialize(Game game, ResourceManager resourceManager)
      {
      // Initialize must run after deserialization, because every line reads a path that only the
      // XML sets. The grenade icons come first, and both their paths and the resulting textures
      // live on the nested GrenadeIconSettings object rather than on this class.
      GrenadeIconSettings.Grenade1Icon = EngineHelper.SafeLoadTexture(game, GrenadeIconSettings.Grenade1IconPath);
      GrenadeIconSettings.Grenade2Icon = EngineHelper.SafeLoadTexture(game, GrenadeIconSettings.Grenade2IconPath);
      GrenadeIconSettings.Grenade3Icon = EngineHelper.SafeLoadTexture(game, GrenadeIconSettings.Grenade3IconPath);
      // Each assignment below follows one pattern: pass the game and the deserialized path to
      // EngineHelper.SafeLoadTexture and store the result in the matching property. A new texture
      // needs its own line here, or it stays null. A second call loads every path again and
      // overwrites each property; this method does not dispose the textures it replaces.
      ButtonBackTextureNormal = EngineHelper.SafeLoadTexture(game, ButtonBackTextureNormalPath);
      ButtonBackTextureUnavailable = EngineHelper.SafeLoadTexture(game, ButtonBackTextureUnavailablePath);
      ButtonBackTextureLocked = EngineHelper.SafeLoadTexture(game, ButtonBackTextureLockedPath);
      ButtonBackTextureCharge = EngineHelper.SafeLoadTexture(game, ButtonBackTextureChargePath);
      PauseButtonActive = EngineHelper.SafeLoadTexture(game, PauseButtonActivePath);
      PauseButtonHovered = EngineHelper.SafeLoadTexture(game, PauseButtonHoveredPath);
      PauseButtonClicked = EngineHelper.SafeLoadTexture(game, PauseButtonClickedPath);
      CameraButtonActive = EngineHelper.SafeLoadTexture(game, CameraButtonActivePath);
      CameraButtonHovered = EngineHelper.SafeLoadTexture(game, CameraButtonHoveredPath);
      CameraButtonClicked = EngineHelper.SafeLoadTexture(game, CameraButtonClickedPath);
      GreenButtonActive = EngineHelper.SafeLoadTexture(game, GreenButtonActivePath);
      GreenButtonHovered = EngineHelper.SafeLoadTexture(game, GreenButtonHoveredPath);
      GreenButtonClicked = EngineHelper.SafeLoadTexture(game, GreenButtonClickedPath);
      BlueButtonActive = EngineHelper.SafeLoadTexture(game, BlueButtonActivePath);
      BlueButtonHovered = EngineHelper.SafeLoadTexture(game, BlueButtonHoveredPath);
      BlueButtonClicked = EngineHelper.SafeLoadTexture(game, BlueButtonClickedPath);
      NextPlanetButtonActive = EngineHelper.SafeLoadTexture(game, NextPlanetButtonActivePath);
      NextPlanetButtonHovered = EngineHelper.SafeLoadTexture(game, NextPlanetButtonHoveredPath);
      NextPlanetButtonClicked = EngineHelper.SafeLoadTexture(game, NextPlanetButtonClickedPath);
      PreviousPlanetButtonActive = EngineHelper.SafeLoadTexture(game, PreviousPlanetButtonActivePath);
      PreviousPlanetButtonHovered = EngineHelper.SafeLoadTexture(game, PreviousPlanetButtonHoveredPath);
      PreviousPlanetButtonClicked = EngineHelper.SafeLoadTexture(game, PreviousPlanetButtonClickedPath);
      PreviousSettingsButtonActive = EngineHelper.SafeLoadTexture(game, PreviousSettingsButtonActivePath);
      PreviousSettingsButtonHovered = EngineHelper.SafeLoadTexture(game, PreviousSettingsButtonHoveredPath);
      PreviousSettingsButtonClicked = EngineHelper.SafeLoadTexture(game, PreviousSettingsButtonClickedPath);
      NextSettingsButtonActive = EngineHelper.SafeLoadTexture(game, NextSettingsButtonActivePath);
      NextSettingsButtonHovered = EngineHelper.SafeLoadTexture(game, NextSettingsButtonHoveredPath);
      NextSettingsButtonClicked = EngineHelper.SafeLoadTexture(game, NextSettingsButtonClickedPath);
      // The health bar textures are loaded after the arrow buttons, in the order background,
      // charge, effects.
      EnemyHealthBarBackground = EngineHelper.SafeLoadTexture(game, EnemyHealthBarBackgroundPath);
      EnemyHealthBarCharge = EngineHelper.SafeLoadTexture(game, EnemyHealthBarChargePath);
      EnemyHealthBarEffects = EngineHelper.SafeLoadTexture(game, EnemyHealthBarEffectsPath);
      PlayerHealthBarBackground = EngineHelper.SafeLoadTexture(game, PlayerHealthBarBackgroundPath);
      PlayerHealthBarCharge = EngineHelper.SafeLoadTexture(game, PlayerHealthBarChargePath);
      PlayerHealthBarEffects = EngineHelper.SafeLoadTexture(game, PlayerHealthBarEffectsPath);
      TimerBackTexture = EngineHelper.SafeLoadTexture(game, TimerBackTexturePath);
      NewTexture = EngineHelper.SafeLoadTexture(game, NewTexturePath);
      GoldStar = EngineHelper.SafeLoadTexture(game, GoldStarPath);
      EmptyStar = EngineHelper.SafeLoadTexture(game, EmptyStarPath);
      BackgroundVictory = EngineHelper.SafeLoadTexture(game, BackgroundVictoryPath);
      MoneyIcon = EngineHelper.SafeLoadTexture(game, MoneyIconPath);
      CrystalIcon = EngineHelper.SafeLoadTexture(game, CrystalIconPath);
      NotAvaliableTexture = EngineHelper.SafeLoadTexture(game, NotAvaliableTexturePath);
      KilledMonstersIcon = EngineHelper.SafeLoadTexture(game, KilledMonstersIconPath);
      // CrosshairTexture is set here like the others, but because its setter is public, any later
      // assignment from outside replaces this value.
      CrosshairTexture = EngineHelper.SafeLoadTexture(game, CrosshairTexturePath);
      AirstrikeTextureNormal = EngineHelper.SafeLoadTexture(game, AirstrikeTextureNormalPath);
      AirstrikeTextureHovered = EngineHelper.SafeLoadTexture(game, AirstrikeTextureHoveredPath);
      AirstrikeTextureCharge = EngineHelper.SafeLoadTexture(game, AirstrikeTextureChargePath);
      // Like GrenadeIconSettings, LifebarSettings is a nested object that must already exist, and
      // the loaded texture is written into it rather than into this class.
      LifebarSettings.LifebarTexture = EngineHelper.SafeLoadTexture(game, LifebarSettings.LifebarTexturePath);
      CompanyLogo = EngineHelper.SafeLoadTexture(game, CompanyLogoPath);
      SelectedProfileBackground = EngineHelper.SafeLoadTexture(game, SelectedProfileBackgroundPath);
      SelectedLevelBackground = EngineHelper.SafeLoadTexture(game, SelectedLevelBackgroundPath);
      PassedLevelImage = EngineHelper.SafeLoadTexture(game, PassedLevelImagePath);
      CreditsImage = EngineHelper.SafeLoadTexture(game, CreditsImagePath);
      SplashImage = EngineHelper.SafeLoadTexture(game, SplashImagePath);
      HelpImage1 = EngineHelper.SafeLoadTexture(game, HelpImage1Path);
      HelpImage2 = EngineHelper.SafeLoadTexture(game, HelpImage2Path);
      HelpImage3 = EngineHelper.SafeLoadTexture(game, HelpImage3Path);
      OpaqueGrayForHelpImage = EngineHelper.SafeLoadTexture(game, OpaqueGrayForHelpImagePath);
      CongratulationBackgroundImage = EngineHelper.SafeLoadTexture(game, CongratulationBackgroundImagePath);
      GameLogo = EngineHelper.SafeLoadTexture(game, GameLogoPath);
      TutorialArrow = EngineHelper.SafeLoadTexture(game, TutorialArrowPath);
      // The three nag screens are the last loads, so an exception in any earlier step leaves all
      // three null.
      NagScreen1 = EngineHelper.SafeLoadTexture(game, NagScreen1Path);
      NagScreen2 = EngineHelper.SafeLoadTexture(game, NagScreen2Path);
      NagScreen3 = EngineHelper.SafeLoadTexture(game, NagScreen3Path);
      }

    /// <summary>
    /// Получить описание необходимого количества врагов по их числу
    /// </summary>
    public string GetDescriptionForCount(int count)
      {
      // Starts empty, so if no entry has a MinCount at or below count, the localization lookup is
      // made with an empty ID.
      string target = "";

      // Every entry is visited with no early exit, and each match overwrites target, so the result
      // is the last qualifying entry in list order. With entries ordered by MinCount 0, 5, 10 and
      // a count of 7, the entries for 0 and 5 match, the entry for 10 does not, and the ID of the
      // 5 entry is used.
      foreach (MonstersCountDescription des in MissionScreenSettings.CountDescriptions)
        {
        // The test is inclusive: a count equal to MinCount qualifies, so with thresholds 0, 5, 10
        // a count of 10 picks the 10 entry. Because the last match wins rather than the largest
        // MinCount, an unsorted list such as 10 then 0 with a count of 12 yields the 0 entry.
        if (count >= des.MinCount)
          target = des.DescriptionID;
        }
      // The chosen ID is resolved through CurrentLocalization at the time of the call, so the text
      // returned follows the language that is active now, not the one that was active when the
      // settings were loaded.
      return LocalizationManager.CurrentLocalization.GetStringById(target);
      }
    }
  }
