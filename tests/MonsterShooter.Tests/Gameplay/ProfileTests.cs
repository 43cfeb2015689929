/*
 * Round-trips saved data through the saves directory. The profile test deletes both profile files,
 * writes one profile either with ProfileManager.Save or as XML through IGameSerializable, and
 * expects a new manager's Initialize to find it, with no XML file left afterwards. A second
 * Initialize without any Save must still find the profile. The upgrade test writes XML that names
 * CoolTimeUpgrade in its type attribute, then reads it, writes it back and reads it again,
 * expecting the concrete class and its values to survive.
 */
using System.IO;
using EngineCore.Common.Serialization;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities.Upgrades;
using Xunit;

namespace MonsterShooter.Tests.Gameplay
{
    /// <summary>
    /// Saves as the game keeps them: profiles through ProfileManager (Profiles.dat, or an older
    /// Profiles.xml read once), and polymorphic data files read through AbstractXmlSerializer.
    /// </summary>
    [Collection("Game")]
    public class ProfileTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProfileSurvivesSaveAndLoad(bool olderXmlSave)
        {
            string xmlPath = Path.Combine(PathHelper.SavesDirectory, "Profiles.xml");
            string datPath = Path.Combine(PathHelper.SavesDirectory, "Profiles.dat");
            // File.Delete does nothing for a missing file, so both cases start with neither save
            // present.
            File.Delete(xmlPath);
            File.Delete(datPath);

            ProfileManager saved = new ProfileManager();
            saved.CurrentProfileName = "Ann";
            ProfileData profile = new ProfileData();
            profile.Name = "Ann";
            profile.Money = 250;
            profile.MaxLevelIndex = 2;
            profile.IsTutorialFinished = true;
            profile.ProfileUpgradeDataList.Add(new ProfileUpgradeData { ID = 3, CurrentLevel = 2 });
            profile.LevelsStatistic.Add(new ProfileLevelStatisticData { GoldStars = 3, PlayCount = 1 });
            profile.GameToolbarState.Add(new ProfileGameToolbarSlotData { UnitInfoTitleID = "ID_Marine", CanRemove = true });
            saved.Profiles.Add(profile);
            if (olderXmlSave)
                IGameSerializable<ProfileManager>.Serialize(saved, xmlPath);
            else
                saved.Save();

            ProfileManager loaded = new ProfileManager();
            // Initialize loads from whichever save file exists; CurrentProfileName must come back
            // with the data, since the lookup uses it.
            loaded.Initialize();

            ProfileData ann = loaded.GetProfileByName(loaded.CurrentProfileName);
            Assert.Equal(new object[] { "Ann", 250, 2, true }, new object[] { ann.Name, ann.Money, ann.MaxLevelIndex, ann.IsTutorialFinished });
            Assert.Equal(2, ann.ProfileUpgradeDataList[0].CurrentLevel);
            Assert.Equal(3, ann.LevelsStatistic[0].GoldStars);
            Assert.Equal("ID_Marine", ann.GameToolbarState[0].UnitInfoTitleID);
            // In the XML case the older file must be gone after loading; in the other case it was
            // never written.
            Assert.False(File.Exists(xmlPath));

            // A restart before any Save finds the profiles again.
            ProfileManager restarted = new ProfileManager();
            // In the XML case this can only pass if loading left the profiles in a form that is
            // read again, as the XML file is already gone.
            restarted.Initialize();
            Assert.Equal(250, restarted.GetProfileByName("Ann").Money);
        }

        [Fact]
        public void AbstractItemKeepsItsConcreteClass()
        {
            string path = Path.Combine(PathHelper.SavesDirectory, "CoolTime.xml");
            File.WriteAllText(path,
                "<AbstractXmlSerializerOfIUpgrade type=\"MonsterShooter.Gameplay.Entities.Upgrades.CoolTimeUpgrade, MonsterShooter.Gameplay\">" +
                "<CoolTimeUpgrade><MaxLevel>3</MaxLevel><ReducePercent>10</ReducePercent></CoolTimeUpgrade></AbstractXmlSerializerOfIUpgrade>");

            IUpgrade read = IGameSerializable<AbstractXmlSerializer<IUpgrade>>.Deserialize(path);
            // Writing back to the same path, then reading again, checks that the type attribute is
            // written and not only read.
            IGameSerializable<AbstractXmlSerializer<IUpgrade>>.Serialize(read, path);
            IUpgrade reread = IGameSerializable<AbstractXmlSerializer<IUpgrade>>.Deserialize(path);

            CoolTimeUpgrade upgrade = Assert.IsType<CoolTimeUpgrade>(reread);
            Assert.Equal(3, upgrade.MaxLevel);
            Assert.Equal(10, upgrade.ReducePercent);
        }
    }
}
