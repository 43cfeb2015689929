/*
 * Computes one SHA-256 digest over a fixed list of files plus every file under the GUI texture
 * folder. Each file is hashed on its own, and the 32-byte results are appended in list order. That
 * concatenation is then hashed again and returned as a lowercase hex string. A file that can't be
 * read is skipped, so it changes the result only by its absence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace MonsterShooter.Gameplay.Common
{
    /// <summary>
    /// Хешер exe-шников
    /// </summary>
    public static class Hasher
    {
        /// <summary>
        /// Копии аргументов запуска программы
        /// </summary>
        public static string[] Args;
        
        /// <summary>
        /// Выполняет хеширование
        /// </summary>
        /// <returns>sha256 sum</returns>
        public static string Hash()
        {
            var Directories = new string[]  {
                                    @".\Content\Textures\GUI",
                                        };

            var Path = new List<string>() { @".\AlienHallway.exe",
                                        @".\DefaultProfile.dat",
                                        @".\EngineCore.dll",
                                        @".\JigLibX.dll",
                                        @".\lua51.dll",
                                        @".\LuaInterface.dll",
                                        @".\MonsterShooter.Gameplay.dll",
                                        @".\Oops.Xna.Framework.dll",
                                        @".\Strings.xml",
                                        @".\TomShane.Neoforce.Controls.dll",
            };
            
            var Sha256 = new SHA256Managed();
            var AllBytes = new List<byte>();
            int Count = Directories.Length;
            
            for(int i = 0; i < Count; i++){
                // GetFiles with AllDirectories also walks subfolders. This call sits outside the
                // try, so a missing folder throws here and Hash itself fails.
                Path.AddRange(Directory.GetFiles(Directories[i].Replace('\\', '/'), "*.*", SearchOption.AllDirectories));
            }
            
            Count = Path.Count;
            for(int i = 0; i < Count; i++){
                byte[] file;
                try{
                    file = File.ReadAllBytes(Path[i].Replace('\\', '/'));
                    // For example, with 12 readable files the final hash input is 12 × 32 = 384
                    // bytes.
                    byte[] ret = Sha256.ComputeHash(file);
                    AllBytes.AddRange(ret);
                }catch(Exception ){
                }
            }
            
            // final array
            var retArray = Sha256.ComputeHash(AllBytes.ToArray());
            
            // BitConverter gives text like 'AB-CD-…'; removing the dashes and lowering the case
            // leaves 64 hex characters.
            return BitConverter.ToString(retArray).Replace("-", string.Empty).ToLower();
        }
    }
}
