namespace VALVATOR.UI
{
    // A slider whose value can be set from state without raising OnValueChanged again.
    public class CycleProtectedSlider : SliderEntryWidget
    {
        public void SafeSetValue(float value)
        {
            // Setting state this way raises no value-changed event, so it cannot feed back as a
            // user change.
            SetValueWithoutNotify(value);
        }
    }
}
