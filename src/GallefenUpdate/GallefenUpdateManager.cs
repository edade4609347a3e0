/*
 * On start, mirrors the update folder into the install folder and reports progress through
 * EventManager. It walks every file under UpdateFolder, subfolders included. A file is copied when
 * it is missing from the install folder or older there. Each copy is reported with its relative
 * path, and StartedMessage is sent only after the walk ends. Any exception, such as a missing
 * update folder, leaves OnStart before StartedMessage.
 */
using System.Configuration;
using System.IO;
using Gallefen;

namespace GallefenUpdate
{
    public class GallefenUpdateManager
    {
        #region Public method

        public void OnStart(string[] args)
        {
            EventManager.Instance.StartingMessage("GallefenUpdate");

            //Copie les fichiers nouveaux ou plus récents du dossier de mise à jour vers l'installation
            string updateFolder = Path.GetFullPath(ConfigurationManager.AppSettings["UpdateFolder"]).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Not normalised: a relative value resolves against the current directory when used.
            string installFolder = ConfigurationManager.AppSettings["InstallFolder"];
            foreach (string updateFile in Directory.GetFiles(updateFolder, "*", SearchOption.AllDirectories))
            {
                // The update folder was made absolute and stripped of trailing separators, so +1
                // skips exactly one separator: folder "/t/Update" and file
                // "/t/Update/sub/deep.txt" give "sub/deep.txt".
                string relativePath = updateFile.Substring(updateFolder.Length + 1);
                string installFile = Path.Combine(installFolder, relativePath);
                // Equal timestamps, or an install copy newer than the update, leave the installed
                // file untouched.
                if (!File.Exists(installFile) || File.GetLastWriteTimeUtc(installFile) < File.GetLastWriteTimeUtc(updateFile))
                {
                    // Needed for nested paths like sub/deep.txt; it does nothing when the folder
                    // already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(installFile));
                    File.Copy(updateFile, installFile, true);
                    EventManager.Instance.SetInformation("Updated : " + relativePath);
                }
            }

            EventManager.Instance.StartedMessage("GallefenUpdate");
        }

        #endregion
    }
}
