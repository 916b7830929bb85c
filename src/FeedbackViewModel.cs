/*
 * Holds one feedback string for data binding. PropertyChanged is raised only when the assigned
 * text differs from the stored text, so assigning the same value again does not refresh bindings.
 */
using System.ComponentModel;

namespace OStudioFramework
{
	public class FeedbackViewModel : INotifyPropertyChanged
	{
		#region FeedbackText
		public const string FeedbackTextPropertyName = "FeedbackText";
		private string _feedbackText;

		public string FeedbackText
		{
			get { return _feedbackText; }
			set
			{
				if (_feedbackText != value)
				{
					_feedbackText = value;
					DoPropertyChanged(FeedbackTextPropertyName);
				}
			}
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public, so other code can raise a change notification for any property name.
		/// </summary>
		public void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
