/*
 * A reusable bottom bar whose bindable BottomButton string is copied into the bottomButton
 * element's Text whenever it changes, so a page can set or bind the caption.
 */
using Xamarin.Forms;
using RalriZa.Core.ViewModels;

namespace RalriZa
{
	public partial class BottomBar : ContentView
	{
		public BottomBar ()
		{
			InitializeComponent ();
		}


		/// <summary>
		/// The callback runs only when the value changes, so the element keeps its markup text
		/// until a non-default value is set.
		/// </summary>
		public static readonly BindableProperty BottomButtonProperty = 
			BindableProperty.Create(
				propertyName: "BottomButton",
				returnType: typeof(string),
				declaringType: typeof(BottomBar),
				defaultValue: null,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged:(bindable,oldValue,newValue) =>
				{
					((BottomBar)bindable).bottomButton.Text = (string)newValue;
				}

			);

		public string BottomButton
		{
			get { return (string)GetValue (BottomButtonProperty); }
			set { SetValue (BottomButtonProperty, value); }
		}
	}
}
