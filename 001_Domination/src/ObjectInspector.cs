/*
 * Exposes three visibility switches of a DominationControlInternal through IObjectInspector2. Each
 * property reads one flag from the control and writes through the control's matching setter
 * method, so the control owns all the state. This object holds nothing but the reference passed to
 * its internal constructor.
 */
namespace Domination
{
    class ObjectInspector : IObjectInspector2
    {
        private DominationControlInternal dominationControl;

        internal ObjectInspector(DominationControlInternal dominationControl)
        {
            this.dominationControl = dominationControl;
        }

        public bool Visible
        {
            get
            {
                return dominationControl.ИнспекторВидим;
            }

            set
            {
                dominationControl.установитьВидимостьИнспектора(value);
            }
        }

        public bool PropertyGridVisible
        {
            get
            {
                return dominationControl.ПанельСвойствВидима;
            }

            set
            {
                dominationControl.установитьВидимостьПанелиСвойств(value);
            }
        }

        public bool CloseButtonVisible
        {
            get
            {
                return dominationControl.КнопкаЗакрытьПанельСвойствВидима;
            }

            set
            {
                dominationControl.установитьВидимостьКнопкиЗакрытьПанелиСвойств(value);
            }
        }
    }
}
