/*
 * Keeps the list of player profiles and the current profile's name, and persists both as a binary
 * Profiles.dat in the saves folder. Initialize must run first. It converts an old Profiles.xml
 * into Profiles.dat once; otherwise it loads the .dat, or writes an empty one when none exists.
 * Create, rename and delete change only the in-memory list until Save is called.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using EngineCore.Common.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    [Serializable]
    public class ProfileManager
    {
        [XmlElement("CurrentProfileName")]
        public String CurrentProfileName { get; set; }

        private List<ProfileData> m_profiles = new List<ProfileData>();
        [XmlArray("Profiles")]
        [XmlArrayItem("Profile")]
        public List<ProfileData> Profiles
        {
            get { return m_profiles; }
            set { m_profiles = value; }
        }

        /// <summary>
        /// Инициализировать менеджер профилей
        /// </summary>
        public void Initialize()
        {
            string path = Path.Combine(PathHelper.SavesDirectory, "Profiles.xml");
            // If both files exist, the XML wins and the existing .dat is overwritten by Save.
            if (File.Exists(path))
            {
                var loaded = IGameSerializable<ProfileManager>.Deserialize(path);
                this.Profiles = loaded.Profiles;
                this.CurrentProfileName = loaded.CurrentProfileName;

                // The data is written back as Profiles.dat before the XML file is deleted.
                Save();
                File.Delete(path);
            }
            else
            {
                path = Path.Combine(PathHelper.SavesDirectory, "Profiles.dat");
                if (!File.Exists(path))
                {
                    // With no saved file, the empty manager (no profiles, null current name) is
                    // written out, so the next start takes the load path.
                    IGameBinarySerializable<ProfileManager>.Serialize(this, path);
                }
                else
                {
                    var loaded = IGameBinarySerializable<ProfileManager>.Deserialize(path);
                    this.Profiles = loaded.Profiles;
                    this.CurrentProfileName = loaded.CurrentProfileName;
                }
            }
        }

        /// <summary>
        /// Сохранить профили в файл
        /// </summary>
        public void Save()
        {
            string path = Path.Combine(PathHelper.SavesDirectory, "Profiles.dat");
            IGameBinarySerializable<ProfileManager>.Serialize(this, path);
        }

        /// <summary>
        /// Получить профиль по имени
        /// </summary>
        /// <param name="profileName">Имя профиля</param>
        /// <returns>Найденный профиль</returns>
        public ProfileData GetProfileByName(String profileName)
        {
            // Linear search by exact, case-sensitive name; with duplicate names the first match is
            // returned.
            foreach (var profile in m_profiles)
            {
                if (profile.Name == profileName)
                    return profile;
            }

            return null;
        }

        /// <summary>
        /// Names are not checked for duplicates. Each call reads DefaultProfile.dat again, so every
        /// new profile is a separate object.
        /// </summary>
        public ProfileData CreateProfile(String profileName)
        {
            // Создать версию по умолчанию
            ProfileData newProfile = ProfileData.GetDefaultProfile();
            newProfile.Name = profileName;

            // Добавить новый профиль
            m_profiles.Add(newProfile);

            return newProfile;
        }

        public void RenameProfile(String profileName, String newName)
        {
            // An unknown name gives null here, and the assignment below then throws
            // NullReferenceException.
            ProfileData profile = GetProfileByName(profileName);

            // Переименвать
            profile.Name = newName;
        }

        public void DeleteProfile(String profileName)
        {
            // An unknown name passes null to Remove, which matches no profile and leaves the list
            // unchanged.
            m_profiles.Remove(GetProfileByName(profileName));
        }
    }
}
