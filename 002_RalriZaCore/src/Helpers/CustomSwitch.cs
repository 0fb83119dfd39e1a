/*
 * Xamarin.Forms Switch subclass that adds two bindable string properties, TextOn and TextOff; both
 * default to null and add no behavior to the switch itself.
 */
using Xamarin.Forms;

namespace RalriZa.Core.Helpers
{
    public class CustomSwitch : Switch
    {
        /// <summary>
        /// The registered names match the CLR wrappers below, which XAML binding relies on to
        /// resolve them.
        /// </summary>
        public static readonly BindableProperty TextOnProperty = BindableProperty.Create(propertyName: "TextOn", returnType: typeof(string), declaringType: typeof(CustomSwitch), defaultValue: default(string));

        public static readonly BindableProperty TextOffProperty = BindableProperty.Create(propertyName: "TextOff", returnType: typeof(string), declaringType: typeof(CustomSwitch), defaultValue: default(string));

        public CustomSwitch()
        {
        } 

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue, so bindings and direct assignment
        /// share one stored value.
        /// </summary>
        public string TextOn
        {
            get { return (string)GetValue(TextOnProperty); }
            set { SetValue(TextOnProperty, value); }
        }

        public string TextOff
        {
            get { return (string)GetValue(TextOffProperty); }
            set { SetValue(TextOffProperty, value); }
        }
    }
}
