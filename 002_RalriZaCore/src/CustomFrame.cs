/*
 * Xamarin.Forms Frame subclass that adds a bindable CustomOutLineColor, so the outline color can
 * be set from XAML or a binding.
 */
using Xamarin.Forms;

namespace RalriZa.Core
{
    public class CustomFrame : Frame
    {
        /// <summary>
        /// Registered as a string with a null default, so the property reads null until it is set;
        /// turning the text into a color is left to whatever reads it.
        /// </summary>
        public static readonly BindableProperty CustomOutLineColorProperty = BindableProperty.Create(propertyName: "CustomOutLineColor", returnType: typeof(string), declaringType: typeof(CustomFrame), defaultValue: default(string));

        public string CustomOutLineColor
        {
            get
            {
                return (string)GetValue(CustomOutLineColorProperty);
            }
            set
            {
                SetValue(CustomOutLineColorProperty, value);
            }
        }
    }
}
