/*
 * Bridges the local security interface to the main form: applying settings builds a configurable
 * policy from three flags and hands it to the form, while the menu-item flag is read and written
 * straight through.
 */
using ВидеоКлиент;
using ВидеоКлиент.Security;

namespace Domination
{
    /// <summary>
    /// Представляет менеджер локальной политики безопасности
    /// </summary>
    public class LocalSecurityManager : ILocalSecurityManager
    {
        главнаяФорма главнаяФорма;
        public LocalSecurityManager(главнаяФорма главнаяФорма)
        {
            this.главнаяФорма = главнаяФорма;
        }

        void ILocalSecurityManager.applySecuritySettings(bool records, bool profile, bool login)
        {
            // A fresh policy is created on every call, so any setting not assigned below keeps
            // whatever создать gives it.
            ПолитикаБезопасностиНастраиваемая политика = ПолитикаБезопасностиНастраиваемая.создать(string.Empty);
            политика.СнимкиЗаписьЭкспорт = records;
            политика.Профиль = profile;
            политика.ВходВСистему = login;
            главнаяФорма.установитьПолитикуБезопасности(политика);
        }

        bool ILocalSecurityManager.LocalSecurityMenuItemEnabled
        {
            get
            {
                return главнаяФорма.LocalSecurityMenuItemEnabled;
            }
            set
            {
                главнаяФорма.LocalSecurityMenuItemEnabled = value;
            }
        }
    }
}
