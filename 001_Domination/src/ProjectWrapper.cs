/*
 * Exposes главнаяФорма's рабочийПроект through IProject2. Savable reads false and ignores writes
 * when no project is set, while Save calls the project directly.
 */
namespace Domination
{
    public class ProjectWrapper : IProject2
    {
        private ВидеоКлиент.главнаяФорма главнаяФорма;

        public ProjectWrapper(ВидеоКлиент.главнаяФорма главнаяФорма)
        {
            this.главнаяФорма = главнаяФорма;
        }

        public bool Savable
        {
            get
            {
                return главнаяФорма.рабочийПроект != null && главнаяФорма.рабочийПроект.Savable;
            }
            set
            {
                if (главнаяФорма.рабочийПроект != null)
                    главнаяФорма.рабочийПроект.Savable = value;
            }
        }

        void IProject2.Save()
        {
            // Unlike Savable, there is no null check here, so рабочийПроект must be set before
            // Save is called.
            главнаяФорма.рабочийПроект.Save();
        }
    }
}
