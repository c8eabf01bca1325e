/*
 * Holds a button's title and disabled flag, raising the parameterless ButtonViewChanged event
 * after each property assignment, even when the value is unchanged.
 */
namespace PrileFen.Helpers
{
    public delegate void ButtonViewChangedHandler();

    public class SegmentedButton
    {
        private string _strTitle = "";
        private bool _blnDisabled = false;

        public event ButtonViewChangedHandler ButtonViewChanged;
        public string Title
        {
            get { return _strTitle; }
            set
            {
                _strTitle = value;
                // With no subscribers the event is null, so invoking it unchecked would throw
                // NullReferenceException.
                if (ButtonViewChanged != null)
                {
                    ButtonViewChanged();
                }
            }
        }

        public bool Disabled
        {
            get { return _blnDisabled; }
            set
            {
                _blnDisabled = value;
                if (ButtonViewChanged != null)
                {
                    ButtonViewChanged();
                }
            }
        }

    }
}
