using System;
using System.Windows;

namespace Rain
{
    /// <summary>
    /// Texts of the overlay and the tray menu in the selected language, read from
    /// Lang/&lt;culture&gt;.xaml: messages under "msg.key", labels under "lable.key".
    /// </summary>
    public class LanguageHelper
    {
        public class Language
        {
            public string CultureName { get; set; }

            internal ResourceDictionary Texts { get; set; }
        }

        public Language SelectedLanguage { get; private set; }

        public LanguageHelper()
        {
            SetLanguage(ResourcesManager.CurrentUsedCultureName);
        }

        /// <summary>
        /// The name is reduced to zh-CN or en-US as ResourcesManager does.
        /// </summary>
        public void SetLanguage(string cultureName)
        {
            cultureName = ResourcesManager.AdjustCultureName(cultureName);
            if (SelectedLanguage == null || SelectedLanguage.CultureName != cultureName)
            {
                SelectedLanguage = new Language
                {
                    CultureName = cultureName,
                    Texts = (ResourceDictionary)Application.LoadComponent(new Uri("/RainClassroom;component/src/Rain/Lang/" + cultureName + ".xaml", UriKind.Relative))
                };
            }
        }

        /// <summary>
        /// A message (isMsg) or a label; the key itself when the language lacks it.
        /// </summary>
        public string GetMsgLableValue(string key, bool isMsg = false)
        {
            return SelectedLanguage.Texts[(isMsg ? "msg." : "lable.") + key] as string ?? key;
        }
    }
}
