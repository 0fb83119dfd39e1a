/*
 * Wraps a single Status string whose setter stores the value and raises a change notification.
 */
namespace RalriZa.Core.Entities
{
	public class ValidateKeyCodeResponse:EntityBase
	{
		private string _status;

		public ValidateKeyCodeResponse()
		{

		}

		public string Status { 
			get{ return _status;}
			set
			{ 
				_status = value;
				RaisePropertyChanged (() => Status);
			}
		}
	}
}
