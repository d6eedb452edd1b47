using System;
using System.IO;
using ReminderCore;

namespace DocEditorAddin.utils
{
    class FileAttributeHelper
    {
        /// <summary>
        /// Метод убирает атрибут только для чтения
        /// </summary>
        /// <param name="path">Полный путь к файлу</param>
        public static void removeReadOnlyAttr(String path)
        {
            // A missing path is ignored, not reported.
            if (File.Exists(path))
            {
                FileAttributes attributes = File.GetAttributes(path);
                // Clears only the ReadOnly bit and keeps every other attribute.
                attributes = attributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(path, attributes);
            }
        }

        /// <summary>
        /// Метод, позволяющий определить, занят ли файл другим процессом.
        /// Отсутствующий файл не считается занятым.
        /// </summary>
        /// <param name="filePath">Полный путь к файлу</param>
        public static bool isFileBlocked(string filePath)
        {
            FileStream fileStream = null;

            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // Opening with FileShare.None fails whenever any other handle is open, which is
                // what counts as "blocked".
                fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None);

                return false;
            }
            catch (System.IO.FileNotFoundException exception)
            {
                ReminderCore.Core.WriteLog("ERROR: " + exception.Message);
                // A missing file counts as not blocked, so a first download never waits.
                return false;
            }
            catch (Exception exception)
            {
                // Any other failure, such as a sharing violation or access denied, falls through
                // and counts as blocked.
                ReminderCore.Core.WriteLog("WARNING: " + exception.Message);
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }

            return true;
        }
    }
}
