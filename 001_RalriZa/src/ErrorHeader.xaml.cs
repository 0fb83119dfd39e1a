/*
 * A header view with a bindable ErrorLabel string; each new value is copied into the errorLabel
 * element's Text, and a null value leaves the label empty.
 */
using Xamarin.Forms;

namespace RalriZa
{
	public partial class ErrorHeader : ContentView
	{
		public ErrorHeader ()
		{
			InitializeComponent ();
		}
			
		/// <summary>
		/// The default binding is one-way, so this view never writes back to its source.
		/// </summary>
		public static readonly BindableProperty ErrorLabelProperty =
			BindableProperty.Create (
				propertyName: "ErrorLabel",
				returnType: typeof(string),
				declaringType: typeof(ErrorHeader),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged:(bindable, oldValue, newValue) =>{
					((ErrorHeader)bindable).errorLabel.Text = (string)newValue;

				}

			);
			
		public string ErrorLabel
		{
			get { return (string)GetValue (ErrorLabelProperty); }
			set { SetValue (ErrorLabelProperty, value); }
		}
	}
}
