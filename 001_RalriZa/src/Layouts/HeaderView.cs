using System;
using Xamarin.Forms;

namespace RalriZa.Layouts
{
	/// <summary>
	/// A page header with a gear button; Changed is raised when the gear is tapped.
	/// </summary>
	public class HeaderView : ContentView
	{
		public event EventHandler Changed;

		public HeaderView()
		{
			var gear = new Button { Text = "⚙", AutomationId = "gear" };
			gear.Clicked += (sender, e) => Changed?.Invoke(this, EventArgs.Empty);
			Content = gear;
		}
	}
}
