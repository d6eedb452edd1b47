using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace DocEditorAddin.utils
{
    class SenderHelper
    {
        /// <summary>
        /// Отправка файла для выбранной версии
        /// </summary>
        /// <param name="fileName">Исходный файл</param>
        /// <param name="fileId">id файла сохраняемого документа</param>
        /// <param name="fileStream">Поток данных из временного файла</param>
        /// <param name="isNew">Если true - то передается в качестве нового приложения, иначе как версия для основного приложения</param>
        public static bool? SendFile(string fileName, string fileId, FileStream fileStream, bool isNew)
        {
            DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);
            DialogResult result = DialogResult.None;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddinModule));

            // The "make main" question is shown only when sending as a version and the user has
            // that right; otherwise result stays None, which is passed on as false.
            if (!isNew && core.IsCurrentUserCanSelectMainAttachments(fileId))
            {
                result = MessageBox.Show(null,
                    resources.GetString("doesMakeAttachmentMain"),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1);
            }
            else if (isNew && !core.IsCreateNewAttachmentFromAttachmentEnabled(fileId))
            {
                MessageBox.Show(null,
                    resources.GetString("creationOfNewAttachmentFromCurrentDisabled"),
                    resources.GetString("dialogWindowCaption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
                // Null means the user was told creation is disabled and nothing was sent; true and
                // false come from core.SendFile.
                return null;
            }

            return core.SendFile(fileName, fileId, fileStream, isNew, result == DialogResult.Yes);
        }

        /// <summary>
        /// Отправка файла на сервер
        /// </summary>
        /// <param name="cardId">id карточки, к которой отправляется файл</param>
        /// <param name="fileStream">Поток данных из временного файла</param>
        /// <param name="name">Имя отправляемого файла</param>
        public static string SendFile(string cardId, FileStream fileStream, string name)
        {
            DocEditorCore core = (DocEditorCore)DocEditorCore.GetInstance(null);

            return core.SendFile(cardId, fileStream, name);
        }
    }
}
