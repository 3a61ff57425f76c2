/*
 * Moves backup plan folders and files from other install locations into the directory given by
 * ConfigurationInfo.GetAppDataSubDir. Migration picks a routine from the AppName setting, and the
 * premium and pro routines visit every source in a fixed order. Because copies overwrite, a
 * same-named file from a later source replaces one from an earlier source. Each source is copied
 * first and deleted afterwards inside its own try block, so a failing source is logged, the rest
 * still run, and a source is removed only when its copy finished.
 */
using System;
using System.IO;
using System.Configuration;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
    public class Utility
    {
        /// <summary>
        /// Any other AppName, including a missing setting, migrates nothing.
        /// </summary>
        public static void Migration()
        {
            string appName = ConfigurationManager.AppSettings["AppName"];
            if (appName == "AutoBackup")
            {
                SavePlans();
            }
            else if (appName == "AutoBackupPremium")
            {
                SavePremiumPlans();
            }
            else if (appName == "AutoBackupPro")
            {
                SaveProPlans();
            }
        }

        /// <summary>
        /// Handles two sources: a whole folder under CommonApplicationData, and loose plan XML
        /// files under Program Files that are spread into per-plan folders. The rules file is moved
        /// only when that Program Files folder exists.
        /// </summary>
        private static void SavePlans()
        {

            try
            {
                string companyName = "\\Gartelix\\AutoBackup";
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                path += companyName;
                string toPath = ConfigurationInfo.GetAppDataSubDir();
                string path2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                path2 = path2 + companyName + "\\instances";
                string toPath2 = toPath + "\\instances";

                //check 2.5
                try
                {
                    // The folder is copied recursively into toPath and deleted only if the copy
                    // did not throw.
                    if (Directory.Exists(path))
                    {
                        copyDirectory(path, toPath);
                        DirectoryInfo dstPath = new DirectoryInfo(path);
                        dstPath.Delete(true);
                        DBG.INFO("update from Gartelix Autobackup 2.5.");
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR(e.ToString());
                }
                //check 2.0
                if (Directory.Exists(path2))
                {
                    try
                    {
                        string[] oldPlan = Directory.GetFiles(path2, "*.xml");
                        foreach (string planPath in oldPlan)
                        {
                            string name = Path.GetFileName(planPath);
                            string[] pName = name.Split('.');
                            string pPath = pName[0];
                            string newPath = toPath2 + "\\" + pPath;
                            string filePath = newPath + "\\" + name;
                            if (!Directory.Exists(newPath))
                                Directory.CreateDirectory(newPath);
                            // Copy then delete; a failure keeps that original but ends the loop,
                            // since the try encloses all files.
                            File.Copy(planPath, filePath, true);
                            File.Delete(planPath);
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }


                    //copy ruleStore
                    try
                    {
                        string ruleStore = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        ruleStore += "\\Galvilix\\Gartelix\\BackupRules.xml";

                        if (File.Exists(ruleStore))
                        {
                            string toRule = toPath + "\\BackupRules.xml";
                            File.Copy(ruleStore, toRule, true);
                            File.Delete(ruleStore);

                            // After the rules file moves, the top folder of its old path under
                            // CommonApplicationData is deleted recursively, with everything else
                            // inside it.
                            string oldPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            oldPath += "\\Galvilix";
                            if (Directory.Exists(oldPath))
                            {
                                DirectoryInfo dstRulePath = new DirectoryInfo(oldPath);
                                dstRulePath.Delete(true);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR(e.ToString());
                    }

                    DBG.INFO("update from Gartelix Autobackup 2.0.");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }

        }
        /// <summary>
        /// The same move for two sources, the per-user folder first and then the machine-wide one,
        /// both into toPath.
        /// </summary>
        private static void SaveWDPlans()
        {
            try
            {
                string toPath = ConfigurationInfo.GetAppDataSubDir();

                string companyName = "\\WD\\WD Anywhere Backup";
                try
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string removedPath = path + "\\WD";
                    path += companyName;
                    if (Directory.Exists(path))
                    {
                        copyDirectory(path, toPath);
                        DirectoryInfo dstPath = new DirectoryInfo(path);
                        dstPath.Delete(true);
                        DirectoryInfo dstPath2 = new DirectoryInfo(removedPath);
                        // Non-recursive delete of the parent folder; if other entries remain it
                        // throws, which is logged after the move has already finished.
                        dstPath2.Delete();
                        DBG.INFO("update from WD Anywhere Backup 3.0");
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR(e.ToString());
                }
                try
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string removedPath = path + "\\WD";
                    path += companyName;
                    if (Directory.Exists(path))
                    {
                        copyDirectory(path, toPath);
                        DirectoryInfo dstPath = new DirectoryInfo(path);
                        dstPath.Delete(true);
                        DirectoryInfo dstPath2 = new DirectoryInfo(removedPath);
                        dstPath2.Delete();
                        DBG.INFO("update from WD Anywhere Backup 2.5");
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR(e.ToString());
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        /// <summary>
        /// Moves one machine-wide folder the same way, removing its parent only when that parent is
        /// empty.
        /// </summary>
        private static void SaveDalvetiaPlans()
        {
            try
            {
                string toPath = ConfigurationInfo.GetAppDataSubDir();

                string companyName = "\\Dalvetia\\AutoBackup";
                try
                {
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string removedPath = path + "\\Dalvetia";
                    path += companyName;
                    if (Directory.Exists(path))
                    {
                        copyDirectory(path, toPath);
                        DirectoryInfo dstPath = new DirectoryInfo(path);
                        dstPath.Delete(true);
                        DirectoryInfo dstPath2 = new DirectoryInfo(removedPath);
                        dstPath2.Delete();
                        DBG.INFO("update from Dalvetia AutoBackup 2.5");
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR(e.ToString());
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }

        /// <summary>
        /// Runs the per-user folder, then SavePlans, SaveWDPlans and SaveDalvetiaPlans, then the
        /// machine-wide folder last, so its files overwrite same-named ones copied before.
        /// </summary>
        private static void SavePremiumPlans()
        {
            string path;
            string copyPath = ConfigurationInfo.GetAppDataSubDir();

            try
            {
                string companyName = "\\Gartelix\\AutoBackup";
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                path += companyName;

                if (Directory.Exists(path))
                {
                    copyDirectory(path, copyPath);
                    DirectoryInfo dstPath = new DirectoryInfo(path);
                    dstPath.Delete(true);
                    DBG.INFO("update from Gartelix AutoBackup 3.5");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }

            SavePlans();
            SaveWDPlans();
            SaveDalvetiaPlans();

            try
            {
                string companyNamePremium = "\\Gartelix\\AutoBackupPro";
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string pathRemoved = path + "\\Gartelix";
                path += companyNamePremium;

                if (Directory.Exists(path))
                {
                    copyDirectory(path, copyPath);
                    DirectoryInfo dstPath = new DirectoryInfo(path);
                    dstPath.Delete(true);
                    DirectoryInfo dstPath2 = new DirectoryInfo(pathRemoved);
                    // Non-recursive, so the shared parent is removed only when nothing else
                    // remains; otherwise the exception is logged.
                    dstPath2.Delete();
                    DBG.INFO("update from Gartelix AutoBackup Premium 2.5");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
        }
        /// <summary>
        /// Runs exactly the premium migration.
        /// </summary>
        private static void SaveProPlans()
        {
            SavePremiumPlans();
        }

        /// <summary>
        /// Copies Src into Dst recursively, creating folders and overwriting files; Dst must be
        /// non-empty because its last character is read.
        /// </summary>
        private static void copyDirectory(string Src, string Dst)
        {
            // A trailing separator lets names be appended directly: "D\sub" becomes "D\sub\", and
            // "a.txt" is copied to "D\sub\a.txt".
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            String[] Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            // Sub directories
            {
                // Directories recurse with a destination named after them; every other entry is
                // copied as a file.
                if (Directory.Exists(Element))
                    copyDirectory(Element, Dst + Path.GetFileName(Element));
                // Files in directory
                else
                    File.Copy(Element, Dst + Path.GetFileName(Element), true);
            }
        }
    }
}
