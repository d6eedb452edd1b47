/*
 * Modal dialog that opens with a suggested attachment name and hands back whatever text is in the
 * box when the user confirms.
 */
using System;
using System.Windows.Forms;

namespace DocEditorAddin
{
    /*
     * Класс для введения имени к вложению
     */

    public partial class AttachmentNameForm : Form
    {
        /* Конструктор формы
         * initialAttachmentName - имя документа
         */
        public AttachmentNameForm(string initialAttachmentName)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the text box.
            this.AttachmentNameField.Text = initialAttachmentName;
            this.CenterToParent();
        }

        private void AttachmentNameForm_Load(object sender, EventArgs e)
        {
        }

        /* Метод вернет имя вложения */
        public string getAttachmentName()
        {
            return this.AttachmentNameField.Text;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog and makes that call return
            // OK; the designer's AcceptButton lets Enter do the same.
            this.DialogResult = DialogResult.OK;
        }
    }
}
