using System;
using Xamarin.Forms;

namespace RalriZa.Core.Helpers
{
	/// <summary>
	/// Custom web view.
	/// </summary>
	public class CustomWebView: WebView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomWebView"/> class.
		/// </summary>
		public CustomWebView ()
		{
		}

		/// <summary>
		/// The URI property.
		/// </summary>
		public static readonly BindableProperty UriProperty = BindableProperty.Create(
			propertyName: "Uri",
			returnType: typeof(string),
			declaringType: typeof(CustomWebView),
			defaultValue: default(string),
			defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Gets or sets the URI.
		/// </summary>
		/// <value>The URI.</value>
		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			// Goes through SetValue so that bindings see the change. Bindings default to TwoWay,
			// so a change made by the view also flows back to the source.
			set { SetValue(UriProperty, value); }
		}

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title", returnType: typeof(string), declaringType: typeof(CustomWebView), defaultValue: default(string));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
	}
}
