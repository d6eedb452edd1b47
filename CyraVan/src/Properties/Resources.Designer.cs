namespace CyraVan.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CyraVan.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Открыть&quot;.
        /// </summary>
        internal static string BUTTON_OPEN {
            get {
                return ResourceManager.GetString("BUTTON_OPEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Убрать&quot;.
        /// </summary>
        internal static string BUTTON_REMOVE {
            get {
                return ResourceManager.GetString("BUTTON_REMOVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Сохранить&quot;.
        /// </summary>
        internal static string BUTTON_SAVE {
            get {
                return ResourceManager.GetString("BUTTON_SAVE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Дата создания&quot;.
        /// </summary>
        internal static string COLUMN_CREATE_DATE {
            get {
                return ResourceManager.GetString("COLUMN_CREATE_DATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Название задачи&quot;.
        /// </summary>
        internal static string COLUMN_NAME {
            get {
                return ResourceManager.GetString("COLUMN_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Достигнуин лимит на число активных пользователей. Пожалуйста обратитесь к администратору системы..
        /// </summary>
        internal static string error_ActiveUserCountExceeded {
            get {
                return ResourceManager.GetString("error_ActiveUserCountExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации в системе. Пожалуйста обратитесь к администратору системы. &lt; 2 &gt;.
        /// </summary>
        internal static string error_BabLoginOrPassword {
            get {
                return ResourceManager.GetString("error_BabLoginOrPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите логин..
        /// </summary>
        internal static string error_empty_login_msg {
            get {
                return ResourceManager.GetString("error_empty_login_msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует пароль. Повторите попытку..
        /// </summary>
        internal static string error_empty_password_msg {
            get {
                return ResourceManager.GetString("error_empty_password_msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отсутствует адрес программы. Повторите попытку..
        /// </summary>
        internal static string error_empty_url_msg {
            get {
                return ResourceManager.GetString("error_empty_url_msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрано более одного элемента.
        /// </summary>
        internal static string error_MultySelectedItem {
            get {
                return ResourceManager.GetString("error_MultySelectedItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У Вас отсутствуют права на создание договора.
        /// </summary>
        internal static string error_PermissionCreateContract {
            get {
                return ResourceManager.GetString("error_PermissionCreateContract", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У Вас отсутствуют права на создание документа.
        /// </summary>
        internal static string error_PermissionCreateDocument {
            get {
                return ResourceManager.GetString("error_PermissionCreateDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У Вас отсутствуют права на создание задачи.
        /// </summary>
        internal static string error_PermissionCreateTask {
            get {
                return ResourceManager.GetString("error_PermissionCreateTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите контакт или письмо.
        /// </summary>
        internal static string error_SelectItem {
            get {
                return ResourceManager.GetString("error_SelectItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации в системе. Пожалуйста обратитесь к администратору системы. &lt; 1 &gt;.
        /// </summary>
        internal static string error_WebServiceClient_404 {
            get {
                return ResourceManager.GetString("error_WebServiceClient_404", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка на сервере СЭД. Пожалуйста обратитесь к администратору системы..
        /// </summary>
        internal static string error_WebServiceClient_500 {
            get {
                return ResourceManager.GetString("error_WebServiceClient_500", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка авторизации в системе. Пожалуйста обратитесь к администратору системы..
        /// </summary>
        internal static string error_WebServiceClient_Msg {
            get {
                return ResourceManager.GetString("error_WebServiceClient_Msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия надстройки устарела и не поддерживается на данном сервере. &lt;{0}&gt;  Пожалуйста обратитесь к администратору системы..
        /// </summary>
        internal static string error_WebServiceClient_OldVersion {
            get {
                return ResourceManager.GetString("error_WebServiceClient_OldVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную растровую копию, похожую на Эмблема значок.ico.
        /// </summary>
        internal static System.Drawing.Bitmap gnome_window_close {
            get {
                object obj = ResourceManager.GetObject("gnome_window_close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отображать в браузере:.
        /// </summary>
        internal static string LABEL_BROWSER {
            get {
                return ResourceManager.GetString("LABEL_BROWSER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Домен:.
        /// </summary>
        internal static string LABEL_DOMAIN {
            get {
                return ResourceManager.GetString("LABEL_DOMAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Хост:.
        /// </summary>
        internal static string LABEL_HOST {
            get {
                return ResourceManager.GetString("LABEL_HOST", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Язык:.
        /// </summary>
        internal static string LABEL_LANGUAGE {
            get {
                return ResourceManager.GetString("LABEL_LANGUAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логин:.
        /// </summary>
        internal static string LABEL_LOGIN {
            get {
                return ResourceManager.GetString("LABEL_LOGIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль:.
        /// </summary>
        internal static string LABEL_PASSWORD {
            get {
                return ResourceManager.GetString("LABEL_PASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период:.
        /// </summary>
        internal static string LABEL_PERIOD {
            get {
                return ResourceManager.GetString("LABEL_PERIOD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Порт:.
        /// </summary>
        internal static string LABEL_PORT {
            get {
                return ResourceManager.GetString("LABEL_PORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес системы:.
        /// </summary>
        internal static string LABEL_URL {
            get {
                return ResourceManager.GetString("LABEL_URL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использовать прокси сервер:.
        /// </summary>
        internal static string LABEL_USE_PROXY {
            get {
                return ResourceManager.GetString("LABEL_USE_PROXY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Английский.
        /// </summary>
        internal static string LANGUAGE_ENGLISH {
            get {
                return ResourceManager.GetString("LANGUAGE_ENGLISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Русский.
        /// </summary>
        internal static string LANGUAGE_RUSSIAN {
            get {
                return ResourceManager.GetString("LANGUAGE_RUSSIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть ссылку в браузере неудачно... .
        /// </summary>
        internal static string Open_url_is_failed {
            get {
                return ResourceManager.GetString("Open_url_is_failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправитель.
        /// </summary>
        internal static string Sender {
            get {
                return ResourceManager.GetString("Sender", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Важные документы.
        /// </summary>
        internal static string TITLE_IMPORTANT_TASK {
            get {
                return ResourceManager.GetString("TITLE_IMPORTANT_TASK", resourceCulture);
            }
        }
    }
}
