using Xamarin.Forms;

namespace RalriZa.Core.Helpers
{
	/// <summary>
	/// WebView with a bindable title; null until set.
	/// </summary>
	public class CustomWebView : WebView
	{
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: default(string));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
	}
}
