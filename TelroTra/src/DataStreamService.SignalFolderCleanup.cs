/*
 * Deletes a signal folder. It removes the files at the top level, in each subfolder and in each
 * sub-subfolder, then the emptied folders from the bottom up, and finally the folder itself. The
 * work runs as a pool task, but the caller blocks on Wait, so the deletion is over before the
 * method returns.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.IO;
using System.Threading.Tasks;

namespace TelroTra
{
    public partial class DataStreamService
    {

        /// <summary>
        /// Delete the files and sub folders (up to two levels) of the given folder and the folder itself,
        /// before new signal files are generated.
        /// </summary>
        private void DeleteFilesifExisted(string foldername)
        {
            // Wait wraps any failure of the task in an AggregateException. The empty handler
            // swallows it, so one failing delete silently leaves the rest of the tree in place.
            try
            {
                Task.Run(() =>
                {
                    // A folder that does not exist is a no-op.
                    if (Directory.Exists(foldername))
                    {
                        string[] files = Directory.GetFiles(foldername);
                        string[] folders = Directory.GetDirectories(foldername);

                        //Delete files in level 1 folder
                        for (int apkFile = 0; apkFile < files.Length; apkFile++)
                        {
                            File.Delete(files[apkFile]);
                        }
                        //Loop through folder level 1
                        for (int level1f = 0; level1f < folders.Length; level1f++)
                        {

                            //Delete files in level 2 folder
                            files = Directory.GetFiles(folders[level1f]);
                            string[] level2folder = Directory.GetDirectories(folders[level1f]);
                            for (int apkFile = 0; apkFile < files.Length; apkFile++)
                            {
                                File.Delete(files[apkFile]);
                            }

                            //Loop through level 2 folder
                            for (int level2f = 0; level2f < level2folder.Length; level2f++)
                            {

                                string[] level3files = Directory.GetFiles(level2folder[level2f]);
                                for (int apkFile = 0; apkFile < level3files.Length; apkFile++)
                                {
                                    File.Delete(level3files[apkFile]);
                                }
                                // Directory.Delete without the recursive flag throws if anything
                                // is still inside, such as a fourth-level folder. Through the
                                // catch that ends the whole cleanup.
                                Directory.Delete(level2folder[level2f]);

                            }
                            Directory.Delete(folders[level1f]);
                        }
                        // Reached only when every level beneath was emptied without error.
                        Directory.Delete(foldername);
                    }
                }).Wait();
            }
            catch (Exception)
            {

            }
        }
    }
}
